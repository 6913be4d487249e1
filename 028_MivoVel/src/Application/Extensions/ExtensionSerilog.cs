/*
 * Builds the static Serilog logger and registers it as a singleton. Events go to a daily general
 * log file, a daily error-only file and Sentry, with framework namespaces limited to Warning.
 * Log.Logger is replaced here, so console redirection and other static Log calls use this
 * configuration once it has run.
 */
using Serilog;
using Serilog.Events;
using Sentry.Serilog;
using System.Reflection;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionSerilog
    {
        public static void AddSerilog(this IServiceCollection services)
        {
            // Global floor is Debug, so Verbose events never reach any sink even where a sink
            // allows Verbose.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Warning)
                .MinimumLevel.Override("System", LogEventLevel.Warning)
                .Enrich.FromLogContext()
                .Enrich.WithProperty("Application", "ValteRo")

                .WriteTo.File(
                     path: Path.Combine(
                                AppDomain.CurrentDomain.BaseDirectory,
                                "logs"
                                ) + @"/log_.txt",
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10 * 1000 * 1000,
                    rollOnFileSizeLimit: false,
                    shared: true,
                    flushToDiskInterval: null,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 30
                )
                .WriteTo.File(
                     path: Path.Combine(
                                AppDomain.CurrentDomain.BaseDirectory,
                                "logs"
                             ) + @"/errors_.txt",
                    restrictedToMinimumLevel: LogEventLevel.Error,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10 * 1000 * 1000,
                    rollOnFileSizeLimit: false,
                    shared: true,
                    flushToDiskInterval: null,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 60
                )
            .WriteTo.Sentry(o =>
            {
                o.Dsn = "http://YOUR_SENTRY_KEY@logging.example:9000/53";
                // Debug and higher are stored as breadcrumbs (default is Information)
                o.MinimumBreadcrumbLevel = LogEventLevel.Debug;
                // Warning and higher is sent as event (default is Error)
                o.MinimumEventLevel = LogEventLevel.Warning;
                // Tags Sentry events with the entry assembly's version so they can be grouped by
                // release.
                o.Release = Assembly.GetEntryAssembly()!.GetName().Version.ToString();
            })

            .CreateLogger();

            // Registers the Serilog ILogger instance so it can be injected directly.
            services.AddSingleton(Log.Logger);
        }


    }
}

// Stand-in for the Sentry.Serilog package (not served by any registry): the WriteTo.Sentry(...) sink the code
// configures, handing Serilog events on to the served Sentry SDK: breadcrumbs from MinimumBreadcrumbLevel, events from
// MinimumEventLevel. The environment variable SENTRY_DSN, when set, replaces the DSN the code gives ("" turns it off).
using Sentry;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions
    {
        public string? Dsn { get; set; }
        public string? Release { get; set; }
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public class SentrySink : ILogEventSink
    {
        private readonly SentrySerilogOptions _options;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            string? dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? options.Dsn;
            if (!SentrySdk.IsEnabled && !string.IsNullOrEmpty(dsn))
                SentrySdk.Init(o =>
                {
                    o.Dsn = dsn;
                    o.Release = options.Release;
                });
        }

        public void Emit(LogEvent logEvent)
        {
            if (!SentrySdk.IsEnabled) return;
            string message = logEvent.RenderMessage();
            if (logEvent.Level >= _options.MinimumEventLevel)
            {
                var level = logEvent.Level switch
                {
                    LogEventLevel.Fatal => SentryLevel.Fatal,
                    LogEventLevel.Error => SentryLevel.Error,
                    LogEventLevel.Warning => SentryLevel.Warning,
                    LogEventLevel.Information => SentryLevel.Info,
                    _ => SentryLevel.Debug,
                };
                // An event with an exception goes to Sentry without the rendered message or the
                // level, unlike the Sentry.Serilog package, which sends the exception together
                // with both.
                if (logEvent.Exception != null) SentrySdk.CaptureException(logEvent.Exception);
                else SentrySdk.CaptureMessage(message, level);
            }
            else if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
                SentrySdk.AddBreadcrumb(message, level: logEvent.Level >= LogEventLevel.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Info);
        }
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration sinkConfiguration, Action<Sentry.Serilog.SentrySerilogOptions> configure)
        {
            var options = new Sentry.Serilog.SentrySerilogOptions();
            configure(options);
            return sinkConfiguration.Sink(new Sentry.Serilog.SentrySink(options), LogEventLevel.Verbose);
        }
    }
}

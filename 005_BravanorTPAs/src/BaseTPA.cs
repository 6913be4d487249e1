/*
 * Common base for terminal classes, holding the terminal model, the state object that subclasses
 * report results through, and a Serilog logger built per instance. The model is stored before
 * CreateLogger runs because the log file name comes from it.
 */
using Sentry.Serilog;
using Serilog;
using System;
using System.Reflection;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs
{
    public class BaseTPA
    {
        protected ILogger _logger;
        protected ITPAState _state;
        protected TPAModelEnum _tpaModel { get; private set; }

        public BaseTPA(TPAModelEnum tpaModel) 
        {
            _tpaModel = tpaModel;
            CreateLogger();
        }

        private void CreateLogger()
        {
            // Debug and above goes to a daily file under logs in the app directory, named after
            // the model, capped at 10 MB, with 30 files kept and sharing across processes. Warning
            // and above also goes to Sentry. The Default, Microsoft and System sources only log
            // Fatal.
            _logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Default", Serilog.Events.LogEventLevel.Fatal)
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Fatal)
                .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Fatal)
                .WriteTo.File(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs") + "/" + TPAModelEnumHelper.GetTPAModelName(_tpaModel) + "_.txt", Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 10000000, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 30)
                .WriteTo.Sentry(o =>
                {
                    o.Dsn = "http://SENTRY_KEY_PLACEHOLDER@logging.example:9000/53";
                    o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Debug;
                    o.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    o.Release = Assembly.GetEntryAssembly().GetName().Version.ToString();
                })
                .CreateLogger();
        }
    }
}

/*
 * Adds the Sentry integration for ASP.NET Core and sets its options through separate
 * AddSentryOptions callbacks. The callbacks configure the same options object in registration
 * order, so a later one would overwrite a field set by an earlier one.
 */
using Sentry.AspNetCore;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionLogger
    {
        /// <summary>
        /// Connection string handed to Sentry as the DSN.
        /// </summary>
        const string dnsAddress = "http://YOUR_SENTRY_KEY@logging.example:9000/53";

        public static void RegisterLogger(this IServiceCollection services)
        {
            // Returns the builder that the following option callbacks attach to.
            var sentryBuilder = services.AddSentry();

            sentryBuilder.AddSentryOptions(opt =>
            {
                opt.Dsn = dnsAddress;
            });

            sentryBuilder.AddSentryOptions(opt =>
            {
                opt.Debug = false;
            });

            // This option will enable Sentry's tracing features. You still need to start transactions and spans.
            sentryBuilder.AddSentryOptions(opt =>
            {
                // 1.0 samples every transaction that is started; 0.5 would keep about half.
                opt.TracesSampleRate = 1.0;
            });

            sentryBuilder.AddSentryOptions(opt =>
            {
                // Adds stack traces to events that carry no exception.
                opt.AttachStacktrace = true;
            });
        }
    }
}

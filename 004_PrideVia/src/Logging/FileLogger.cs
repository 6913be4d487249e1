/*
 * Builds one text line per log entry (local timestamp, level, category and message) and appends it
 * to a file, adding the exception text on following lines when one is passed. Each logger gets its
 * path and lock object from whoever creates it, so loggers sharing both take turns writing. The
 * extension method registers the provider that creates these loggers.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace PrideVia.Logging
{
    public class FileLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly string _logFilePath;
        private readonly object _lock;

        public FileLogger(string categoryName, string logFilePath, object lockObject)
        {
            _categoryName = categoryName;
            _logFilePath = logFilePath;
            _lock = lockObject;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None passes, so this logger does no minimum-level filtering of
            // its own.
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            var message = formatter(state, exception);
            // Local time to the millisecond, not UTC; the level prints by its enum name, such as
            // Warning.
            var logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {_categoryName} - {message}";

            if (exception != null)
            {
                logEntry += $"{Environment.NewLine}Exception: {exception}";
            }

            // The lock only serializes writers that were given this same object; AppendAllText
            // opens and closes the file on each call, so no handle stays open between entries.
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
                }
                catch
                {
                    // Silently fail if logging fails
                }
            }
        }
    }

    public static class FileLoggerExtensions
    {
        /// <summary>
        /// retainDays goes straight to the provider, which prunes old files once, when it is
        /// constructed.
        /// </summary>
        public static ILoggingBuilder AddFileLogger(this ILoggingBuilder builder, string logDirectory, int retainDays = 7)
        {
            builder.AddProvider(new FileLoggerProvider(logDirectory, retainDays));
            return builder;
        }
    }
}

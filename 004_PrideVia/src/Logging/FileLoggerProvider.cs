/*
 * Creates loggers that all write to one dated log file in a chosen directory, falling back to the
 * system temp folder if preparing that directory throws. The file path is computed once, in the
 * constructor, so a process running past midnight keeps writing to the earlier day's file. Loggers
 * are cached by category and all share the provider's single lock, so their appends to that file
 * are serialized. Files older than the retention period are pruned once, during construction, and
 * only when the chosen directory was set up without error.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Extensions.Logging;

namespace PrideVia.Logging
{
    public class FileLoggerProvider : ILoggerProvider
    {
        private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();
        private readonly string _logDirectory;
        private readonly string _logFilePath;
        private readonly object _lock = new();
        private readonly int _retainDays;

        public FileLoggerProvider(string logDirectory, int retainDays = 7)
        {
            // Whitespace-only input also throws here, before the try block, so it never reaches
            // the temp-folder fallback.
            if (string.IsNullOrWhiteSpace(logDirectory))
                throw new ArgumentException("Log directory cannot be null or empty", nameof(logDirectory));

            _retainDays = retainDays;

            try
            {
                // Convert to absolute path if relative
                if (!Path.IsPathRooted(logDirectory))
                {
                    // A relative path resolves against the process's current working directory,
                    // not the executable's folder.
                    logDirectory = Path.GetFullPath(logDirectory);
                }

                // Ensure directory exists
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }

                _logDirectory = logDirectory;
                // The yyyyMMdd part of the name comes from the local date, giving one file per
                // calendar day.
                var fileName = $"Solneren_{DateTime.Now:yyyyMMdd}.log";
                _logFilePath = Path.Combine(logDirectory, fileName);

                // Clean up old log files
                CleanupOldLogs();
            }
            catch (Exception ex)
            {
                // Fallback to temp directory if app directory is not accessible
                var fallbackDir = Path.GetTempPath();
                _logDirectory = fallbackDir;
                var fallbackFileName = $"Solneren_{DateTime.Now:yyyyMMdd}.log";
                _logFilePath = Path.Combine(fallbackDir, fallbackFileName);

                // The message box blocks the constructor until the user dismisses it, and no
                // pruning runs for the temp folder.
                System.Windows.MessageBox.Show($"Error setting up log directory: {ex.Message}\n\nUsing temp directory: {fallbackDir}", "Logging Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        private void CleanupOldLogs()
        {
            try
            {
                // Files are judged by LastWriteTime, not the date in their name: with 7, a file
                // last written more than seven days before now is deleted. With 0 the cutoff is
                // the current moment.
                var cutoffDate = DateTime.Now.AddDays(-_retainDays);
                // Only files with this prefix and the .log extension are considered, so other
                // files in the folder are left alone.
                var logFiles = Directory.GetFiles(_logDirectory, "Solneren_*.log");

                foreach (var file in logFiles)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffDate)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // Silently fail if we can't delete a log file
                        }
                    }
                }
            }
            catch
            {
                // Silently fail if cleanup fails
            }
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Loggers are cached per category; if two threads race, the factory may run twice, but
            // only one logger is stored and returned to both.
            return _loggers.GetOrAdd(categoryName, name => new FileLogger(name, _logFilePath, _lock));
        }

        public void Dispose()
        {
            // Clearing the cache is enough here, because the loggers hold no open file handles.
            _loggers.Clear();
        }
    }
}

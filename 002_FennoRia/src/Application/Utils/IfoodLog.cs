/*
 * Writes each log line as timestamp, level and formatted message, with the exception's text on the
 * following lines when one is given.
 */
using Microsoft.Extensions.Logging;

namespace FennoRia.Application.Utils;

/// <summary>
/// The one logger the services share: each entry goes to the console and to logs/FennoRia-yyyyMMdd.log beside the
/// program.
/// </summary>
public class IfoodLog : ILogger
{
    /// <summary>
    /// Held for both writes, so lines from concurrent calls neither interleave nor split between
    /// the console and the file.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Scopes are not supported: callers get null and nothing is added to the line.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <summary>
    /// Every level except None is written; there is no minimum level.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {formatter(state, exception)}" + (exception == null ? "" : Environment.NewLine + exception);
        string folder = Path.Combine(AppContext.BaseDirectory, "logs");
        lock (_lock)
        {
            Console.WriteLine(line);
            Directory.CreateDirectory(folder);
            // The folder is created again before each write, so deleting it while running does not
            // stop logging.
            File.AppendAllText(Path.Combine(folder, $"FennoRia-{DateTime.Now:yyyyMMdd}.log"), line + Environment.NewLine);
        }
    }
}

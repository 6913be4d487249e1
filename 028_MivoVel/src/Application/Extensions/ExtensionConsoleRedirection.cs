/*
 * Copies console output into the static Serilog logger while still writing it to the original
 * console. RedirectConsoleToSerilog wraps the current standard output and error writers; each
 * wrapper logs at Information or Error by its flag, then forwards the same text. Call it after
 * Log.Logger is configured, or events go to whatever logger is current at that moment.
 */
using Serilog;

namespace MivoVel.Application.Extensions
{

    public static class ExtensionConsoleRedirection
    {
        public static void RedirectConsoleToSerilog()
        {
            // Wraps the writer that is current at call time, so a later SetOut elsewhere replaces
            // this redirection.
            Console.SetOut(new SerilogConsoleWriter(Console.Out));
            Console.SetError(new SerilogConsoleWriter(Console.Error, true));
        }
    }


    public class SerilogConsoleWriter : TextWriter
    {
        /// <summary>
        /// Receives every value after logging, so console output keeps appearing.
        /// </summary>
        private readonly TextWriter _originalWriter;
        /// <summary>
        /// Chooses the log level: Error for standard error, Information for standard output.
        /// </summary>
        private readonly bool _isError;

        public SerilogConsoleWriter(TextWriter originalWriter, bool isError = false)
        {
            _originalWriter = originalWriter;
            _isError = isError;
        }

        public override System.Text.Encoding Encoding => _originalWriter.Encoding;

        /// <summary>
        /// Logs every line, including null or empty ones, before forwarding.
        /// </summary>
        public override void WriteLine(string? value)
        {
            if (_isError)
            {
                Log.Error("Console Error: {Message}", value);
            }
            else
            {
                Log.Information("Console Output: {Message}", value);
            }

            _originalWriter.WriteLine(value);
        }

        public override void Write(string? value)
        {
            // Whitespace-only fragments are forwarded but not logged, which keeps bare newlines
            // and padding out of the log.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (_isError)
                {
                    Log.Error("Console Error: {Message}", value);
                }
                else
                {
                    Log.Information("Console Output: {Message}", value);
                }
            }

            _originalWriter.Write(value);
        }

        /// <summary>
        /// Forwards only; a single character reaches the console with no log event.
        /// </summary>
        public override void Write(char value)
        {
            _originalWriter.Write(value);
        }
    }
}

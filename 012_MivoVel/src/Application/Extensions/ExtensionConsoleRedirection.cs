/*
 * Wraps the process's standard output and error writers so that text written through Console also
 * goes to the Serilog static logger, at Information level for output and Error level for errors.
 * All text still reaches the original streams. Log entries go through the static Log class, so
 * they reach whatever logger it holds when each write happens.
 */
using System.Text;
using Serilog;

namespace MivoVel.Application.Extensions;

public static class ExtensionConsoleRedirection{
    public static void RedirectConsoleToSerilog()
    {
        Console.SetOut(new SerilogConsoleWriter(Console.Out));
        Console.SetError(new SerilogConsoleWriter(Console.Error, true));
    }
}

/// <summary>
/// isError selects the log level. originalWriter receives every write unchanged, so console output
/// is never suppressed.
/// </summary>
public class SerilogConsoleWriter(TextWriter originalWriter, bool isError = false) : TextWriter
{
    public override Encoding Encoding => originalWriter.Encoding;

    public override void WriteLine(string? value)
    {
        if (isError)
            Log.Error("Console Error: {Message}", value);
        else
            Log.Information("Console Output: {Message}", value);

        // Also write to original console
        originalWriter.WriteLine(value);
    }

    public override void Write(string? value)
    {
        // Empty or whitespace-only fragments, such as a bare newline, are passed through without a
        // log entry.
        if (!string.IsNullOrWhiteSpace(value))
        {
            if (isError)
                Log.Error("Console Error: {Message}", value);
            else
                Log.Information("Console Output: {Message}", value);
        }

        originalWriter.Write(value);
    }

    /// <summary>
    /// Single-character writes skip logging and only reach the original writer.
    /// </summary>
    public override void Write(char value)
    {
        //ignore single chars
        originalWriter.Write(value);
    }
}

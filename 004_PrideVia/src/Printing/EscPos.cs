/*
 * Formats fixed-width receipt text and sends raw bytes to a Windows printer queue. Ascii,
 * TwoColumns and FormatAmount build plain ASCII lines sized to LineWidth. Send copies the managed
 * bytes into unmanaged memory, then opens the printer and starts a document and a page. It writes
 * the bytes, ends the page, then the document, and always closes the handle; the spooler needs
 * this call order.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace PrideVia.Printing;

/// <summary>
/// Sends raw bytes (e.g. an ESC/POS ticket) directly to a Windows printer queue
/// through the winspool spooler API.
/// </summary>
internal static class EscPos
{
    /// <summary>Receipt width in characters.</summary>
    public const int LineWidth = 42;

    /// <summary>
    /// Passed by reference with level 1 to StartDocPrinterW, so the field order must match the
    /// DOC_INFO_1W layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private sealed class DOCINFOW
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDocName = null!;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? pOutputFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDataType = null!;
    }

    [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string printerName, out nint printerHandle, nint defaults);

    [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool ClosePrinter(nint printerHandle);

    [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int StartDocPrinter(nint printerHandle, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOW documentInfo);

    [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool EndDocPrinter(nint hPrinter);

    [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool StartPagePrinter(nint hPrinter);

    [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool EndPagePrinter(nint hPrinter);

    [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    private static extern bool WritePrinter(nint hPrinter, nint pBytes, int dwCount, out int dwWritten);

    /// <summary>A line of dashes spanning the receipt width.</summary>
    public static string Separator() => new string('-', LineWidth);

    /// <summary>Left and right texts on one line (left flush left, right flush right).</summary>
    public static string TwoColumns(string left, string right)
    {
        left = Ascii(left);
        right = Ascii(right);
        // Example: "Total:" (6 chars) and "1.234,56 EUR" (12 chars) give 42 - 6 - 12 = 24 spaces,
        // filling exactly 42 columns.
        var spaces = LineWidth - left.Length - right.Length;
        // At least one space is kept, so when the texts together exceed 41 characters the line
        // runs past LineWidth.
        if (spaces < 1) spaces = 1;
        return left + new string(' ', spaces) + right;
    }

    /// <summary>Formats an amount in cents as e.g. "1.234,56 EUR".</summary>
    public static string FormatAmount(int cents)
    {
        // Example: 123456 cents becomes 1234.56m; the separators come from the current culture, so
        // "1.234,56" appears only under a culture that groups with '.' and uses ',' for decimals.
        var amount = cents / 100m;
        return amount.ToString("N2", CultureInfo.CurrentCulture) + " EUR";
    }

    /// <summary>Strips accents, maps non-breaking spaces to spaces and replaces any other non-ASCII character with '?'.</summary>
    public static string Ascii(string text)
    {
        // FormD splits "é" into 'e' plus a combining accent; the accent is a non-spacing mark and
        // is dropped below, leaving 'e'. Characters with no ASCII base, such as '€', become '?'.
        var normalized = text.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        foreach (var c in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            if (c == '\u00A0' || c == '\u202F') sb.Append(' ');
            else sb.Append(c <= 0x7f ? c : '?');
        }
        return sb.ToString();
    }

    /// <summary>Writes raw bytes into the spooler as a RAW document.</summary>
    public static bool Send(string printerName, byte[] bytes)
    {
        // Unmanaged memory is needed because WritePrinter takes a raw pointer; the finally block
        // frees it even if sending throws.
        var buffer = Marshal.AllocCoTaskMem(bytes.Length);
        try
        {
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return Send(printerName, buffer, bytes.Length);
        }
        finally
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }

    private static bool Send(string printerName, nint pBytes, int byteCount)
    {
        var di = new DOCINFOW { pDocName = "Solneren Ticket", pDataType = "RAW" };
        // Returning before the try means ClosePrinter runs only for a handle that was actually
        // opened.
        if (!OpenPrinter(printerName, out var handle, nint.Zero)) return false;
        bool docStarted = false, pageStarted = false;
        try
        {
            // StartDocPrinter returns 0 on failure; the early return leaves docStarted false, so
            // the finally block only closes the printer.
            if (StartDocPrinter(handle, 1, di) == 0) return false;
            docStarted = true;
            if (!StartPagePrinter(handle)) return false;
            pageStarted = true;

            // A short write counts as failure, but the page and document are still ended below.
            var ok = WritePrinter(handle, pBytes, byteCount, out var written) && written == byteCount;
            // Flags are cleared before each End call so the finally block does not end the page or
            // document a second time.
            pageStarted = false;
            var pageEnded = EndPagePrinter(handle);
            docStarted = false;
            var docEnded = EndDocPrinter(handle);
            return ok && pageEnded && docEnded;
        }
        finally
        {
            // These run only after an early return or an exception between starting and ending.
            if (pageStarted) EndPagePrinter(handle);
            if (docStarted) EndDocPrinter(handle);
            ClosePrinter(handle);
        }
    }
}

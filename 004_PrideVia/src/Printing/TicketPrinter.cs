using System.Globalization;
using System.Runtime.InteropServices;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using PrideVia.Properties;
using JalbeNo;
using Microsoft.Extensions.Logging;

namespace PrideVia.Printing;

/// <summary>One printed line: a denomination value and how many pieces it takes.</summary>
public sealed class TicketLine
{
    public TicketLine(int valueCents, int pieces)
    {
        ValueCents = valueCents;
        Pieces = pieces;
    }

    public int ValueCents { get; }
    /// <summary>
    /// Settable so TicketSection.Add can merge repeated values into one line.
    /// </summary>
    public int Pieces { get; set; }
}

/// <summary>
/// A titled group of denomination lines on a ticket, with an optional code.
/// </summary>
public sealed class TicketSection
{
    public TicketSection(string title, string? code = null)
    {
        Title = title;
        Code = code;
    }

    /// <summary>Printed heading of the section.</summary>
    public string Title { get; }
    public string? Code { get; }
    public List<TicketLine> Lines { get; } = new();
    /// <summary>
    /// Computed on each read: 2 x 2000 plus 3 x 50 gives 4150 cents.
    /// </summary>
    public int TotalCents => Lines.Sum(l => l.ValueCents * l.Pieces);

    public void Add(int valueCents, int pieces)
    {
        // Zero or negative values or counts are dropped, so every line is positive and zero-count
        // entries never count towards HasCash.
        if (valueCents <= 0 || pieces <= 0)
            return;
        // One line per value: Add(1000, 2) then Add(1000, 3) leaves a single line of 5.
        var line = Lines.FirstOrDefault(l => l.ValueCents == valueCents);
        if (line is not null)
            line.Pieces += pieces;
        else
            Lines.Add(new TicketLine(valueCents, pieces));
    }

    /// <summary>Adds all EUR denominations of the given cash; other currencies are skipped.</summary>
    public void Add(CashType? cash)
    {
        // Null cash or a null denomination list adds nothing.
        if (cash?.Denomination is null)
            return;
        foreach (var d in cash.Denomination)
        {
            // The match is ordinal and case-sensitive, so "eur" is skipped.
            if (d.cc != "EUR") continue;
            // fv is taken as cents. Entries where either field fails to parse are skipped
            // silently.
            if (int.TryParse(d.fv, out var value) && int.TryParse(d.Piece, out var pieces))
                Add(value, pieces);
        }
    }
}

/// <summary>A ticket: an operation header, the sections of denominations with their totals,
/// and the optional transaction result.</summary>
public sealed class TicketData
{
    public TicketData(string title) => Title = title;

    /// <summary>Printed header of the ticket.</summary>
    public string Title { get; }
    public string? ResultText { get; set; }
    /// <summary>
    /// Set when the ticket is created, so the printed time is the creation time, not the print
    /// time.
    /// </summary>
    public DateTime Timestamp { get; } = DateTime.Now;
    /// <summary>Sections in display order.</summary>
    public List<TicketSection> Sections { get; } = new();

    /// <summary>
    /// Empty sections don't count. A ticket without any line isn't printed, even with a ResultText.
    /// </summary>
    public bool HasCash => Sections.Any(s => s.Lines.Count > 0);

    /// <summary>Adds a section with the given heading and optional code.</summary>
    public TicketSection AddSection(string title, string? code = null)
    {
        var section = new TicketSection(title, code);
        Sections.Add(section);
        return section;
    }
}

/// <summary>
/// Prints operation tickets straight to the receipt printer via the winspool
/// raw printing API, with the ESC/POS byte stream built by ESCPOS_NET.
/// </summary>
public class TicketPrinter
{
    private readonly ILogger<TicketPrinter> _logger;

    public TicketPrinter(ILogger<TicketPrinter> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// True when ticket printing is enabled and a printer is configured.
    /// </summary>
    public bool Enabled =>
        App.Default.print_tickets &&
        !string.IsNullOrWhiteSpace(App.Default.printer_name);

    /// <summary>
    /// Prints a ticket; silently does nothing (and logs) when disabled,
    /// empty, or when the printer can't be reached — a printing failure
    /// must never break the operation itself.
    /// </summary>
    public void PrintTicket(TicketData ticket)
    {
        // Every exception is logged here, so printing never fails the caller's operation.
        try
        {
            if (!Enabled)
            {
                _logger.LogDebug("Ticket printing disabled, skipping ticket '{Title}'", ticket.Title);
                return;
            }
            if (!ticket.HasCash)
            {
                _logger.LogInformation("Ticket '{Title}' has no cash movements, nothing to print", ticket.Title);
                return;
            }
            var printerName = App.Default.printer_name;
            var bytes = BuildTicket(ticket);
            if (EscPos.Send(printerName, bytes))
                _logger.LogInformation("Ticket '{Title}' printed on '{Printer}' ({Bytes} bytes)", ticket.Title, printerName, bytes.Length);
            else
                _logger.LogError("Failed to print ticket '{Title}' on '{Printer}' (Win32 error {Error})",
                    ticket.Title, printerName, Marshal.GetLastWin32Error());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error printing ticket '{Title}'", ticket.Title);
        }
    }

    private static byte[] BuildTicket(TicketData ticket)
    {
        var e = new EPSON();
        var chunks = new List<byte[]>
        {
            e.CenterAlign(),
            e.SetStyles(PrintStyle.DoubleHeight | PrintStyle.DoubleWidth | PrintStyle.Bold),
            e.PrintLine("SOLNEREN"),
            // normal size so long operation titles fit the receipt width
            e.SetStyles(PrintStyle.Bold),
            e.PrintLine(EscPos.Ascii(ticket.Title.ToUpperInvariant())),
            e.SetStyles(PrintStyle.None),
            e.LeftAlign(),
            e.PrintLine(EscPos.Separator()),
            e.PrintLine(EscPos.Ascii($"{LocalizedText.Get("TicketDate", "Data")}: {ticket.Timestamp:dd/MM/yyyy HH:mm:ss}")),
            e.PrintLine(EscPos.Separator()),
        };

        // Sections print in list order. Empty ones are left out, heading included.
        foreach (var section in ticket.Sections.Where(s => s.Lines.Count > 0))
        {
            chunks.Add(e.SetStyles(PrintStyle.Bold));
            chunks.Add(e.PrintLine(EscPos.Ascii(section.Title.ToUpperInvariant())));
            chunks.Add(e.SetStyles(PrintStyle.None));
            // Sorted only for printing, highest value first. Lines keeps insertion order.
            foreach (var line in section.Lines.OrderByDescending(l => l.ValueCents))
                chunks.Add(e.PrintLine(FormatLine(line)));
            chunks.Add(e.SetStyles(PrintStyle.Bold));
            chunks.Add(e.PrintLine(EscPos.TwoColumns($"{LocalizedText.Get("TicketTotal", "Total")}:", EscPos.FormatAmount(section.TotalCents))));
            chunks.Add(e.SetStyles(PrintStyle.None));
            chunks.Add(e.PrintLine(EscPos.Separator()));
        }

        if (!string.IsNullOrEmpty(ticket.ResultText))
            chunks.Add(e.PrintLine(EscPos.Ascii(LocalizedText.Get("TicketResult", "Resultado") + ": " + ticket.ResultText)));

        chunks.Add(e.PartialCutAfterFeed(4));
        return ByteSplicer.Combine(chunks.ToArray());
    }

    private static string FormatLine(TicketLine line)
    {
        // Same layout as the inventory rows: the amount is right-aligned in 12 characters and the
        // pieces in 4. InvariantCulture affects only the pieces, not the amount.
        var left = string.Format(CultureInfo.InvariantCulture, "{0,12} x {1,4}", EscPos.FormatAmount(line.ValueCents), line.Pieces);
        var right = EscPos.FormatAmount(line.ValueCents * line.Pieces);
        return EscPos.TwoColumns(left, right);
    }
}

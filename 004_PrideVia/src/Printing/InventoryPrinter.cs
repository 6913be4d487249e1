using System.Globalization;
using System.Runtime.InteropServices;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using PrideVia.Data;
using PrideVia.Solneren;
using PrideVia.Properties;
using Microsoft.Extensions.Logging;

namespace PrideVia.Printing;

/// <summary>
/// Prints a device-reported inventory straight from the device data model: a header
/// with date, origin and employee, then the denominations grouped by value and split
/// into bills (value >= 5,00) and coins (value &lt; 5,00), each with a subtotal, and
/// finally the machine-reported total.
/// </summary>
public sealed class InventoryPrinter
{
    /// <summary>Denominations at or above this value (5,00) go under bills, below it under coins.</summary>
    private const int SmallestNoteCents = 500;

    private readonly ILogger<InventoryPrinter> _logger;
    private readonly IEmployeeContext _employee;

    public InventoryPrinter(ILogger<InventoryPrinter> logger, IEmployeeContext employee)
    {
        _logger = logger;
        _employee = employee;
    }

    /// <summary>True when inventory printing is enabled and a printer is configured.</summary>
    public bool Enabled =>
        App.Default.print_tickets &&
        !string.IsNullOrWhiteSpace(App.Default.printer_name);

    /// <summary>
    /// Prints the denominations currently reported by the device as an inventory ticket.
    /// <paramref name="originLabel"/> says where the amounts come from;
    /// <paramref name="totalCents"/> is the machine-reported cash total.
    /// </summary>
    public bool Print(string originLabel, IReadOnlyList<DenominationModel> denominations, int totalCents)
    {
        // Any failure is logged and reported as false, so nothing propagates to the cash
        // operation.
        try
        {
            if (!Enabled)
            {
                _logger.LogInformation("Ticket printing disabled, skipping inventory ({Origin})", originLabel);
                return false;
            }

            var printerName = App.Default.printer_name;
            // Empty when neither id nor name is set, which makes Build leave out the employee
            // line.
            var employee = string.IsNullOrWhiteSpace(_employee.Id) && string.IsNullOrWhiteSpace(_employee.Name)
                ? string.Empty
                : TransactionDisplay.EmployeeLabel(_employee.Id, _employee.Name);
            var bytes = Build(new EPSON(), originLabel, denominations, totalCents, DateTime.Now, employee);
            if (EscPos.Send(printerName, bytes))
            {
                _logger.LogInformation("Inventory ({Origin}) printed on '{Printer}' ({Bytes} bytes)",
                    originLabel, printerName, bytes.Length);
                return true;
            }

            _logger.LogError("Failed to print inventory ({Origin}) on '{Printer}' (Win32 error {Error})",
                originLabel, printerName, Marshal.GetLastWin32Error());
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error printing inventory ({Origin})", originLabel);
            return false;
        }
    }

    private static byte[] Build(
        EPSON e,
        string originLabel,
        IReadOnlyList<DenominationModel> denominations,
        int totalCents,
        DateTime printedAt,
        string employee)
    {
        var chunks = new List<byte[]>
        {
            e.CenterAlign(),
            e.SetStyles(PrintStyle.DoubleHeight | PrintStyle.DoubleWidth | PrintStyle.Bold),
            e.PrintLine("SOLNEREN"),
            e.SetStyles(PrintStyle.Bold),
            e.PrintLine(EscPos.Ascii(LocalizedText.Get("WpfInventory", "Inventário").ToUpperInvariant())),
            e.SetStyles(PrintStyle.None),
            e.LeftAlign(),
            e.PrintLine(EscPos.Separator()),
            e.PrintLine(EscPos.Ascii(LocalizedText.Get("TicketDate", "Data") + ": " + printedAt.ToString("dd/MM/yyyy HH:mm:ss"))),
            e.PrintLine(EscPos.Ascii(LocalizedText.Get("WpfOrigin", "Origem") + ": " + originLabel)),
        };
        if (!string.IsNullOrWhiteSpace(employee))
            chunks.Add(e.PrintLine(EscPos.Ascii(LocalizedText.Get("HistoryEmployee", "Empregado") + ": " + employee)));
        chunks.Add(e.PrintLine(EscPos.Separator()));

        // group by nominal value (a value can be reported by more than one unit/bin)
        var lines = denominations
            .GroupBy(d => d.Value)
            .Select(g => (ValueCents: g.Key, Count: g.Sum(d => d.Count)))
            .OrderByDescending(l => l.ValueCents)
            .ToList();

        // The split is at SmallestNoteCents: 500 goes under bills and 200 under coins. Each part
        // keeps the descending order.
        AddSection(e, chunks, LocalizedText.Get("WpfBills", "Notas"), lines.Where(l => l.ValueCents >= SmallestNoteCents).ToList());
        AddSection(e, chunks, LocalizedText.Get("WpfCoins", "Moedas"), lines.Where(l => l.ValueCents < SmallestNoteCents).ToList());

        chunks.Add(e.SetStyles(PrintStyle.Bold));
        // This prints the machine-reported totalCents, not the sum of the subtotals, so the two
        // can differ on paper.
        chunks.Add(e.PrintLine(EscPos.TwoColumns(LocalizedText.Get("TicketTotal", "Total").ToUpperInvariant() + ":", EscPos.FormatAmount(totalCents))));
        chunks.Add(e.SetStyles(PrintStyle.None));
        chunks.Add(e.PartialCutAfterFeed(4));
        // Chunks are joined in list order, which is the print order.
        return ByteSplicer.Combine(chunks.ToArray());
    }

    private static void AddSection(EPSON e, List<byte[]> chunks, string title, IReadOnlyList<(int ValueCents, int Count)> lines)
    {
        // An empty group prints nothing, not even its title or separator.
        if (lines.Count == 0)
            return;

        chunks.Add(e.SetStyles(PrintStyle.Bold));
        chunks.Add(e.PrintLine(EscPos.Ascii(title.ToUpperInvariant())));
        chunks.Add(e.SetStyles(PrintStyle.None));

        foreach (var l in lines)
        {
            // The amount is right-aligned in 12 characters and the count in 4. Under a comma
            // culture, 2000 cents x 3 gives "   20,00 EUR x    3". Longer amounts widen the
            // column. InvariantCulture affects only the count, not the amount.
            var left = string.Format(CultureInfo.InvariantCulture, "{0,12} x {1,4}", EscPos.FormatAmount(l.ValueCents), l.Count);
            // The line amount is value times count, e.g. 2000 x 3 = 6000 cents.
            chunks.Add(e.PrintLine(EscPos.TwoColumns(left, EscPos.FormatAmount(l.ValueCents * l.Count))));
        }

        // The subtotal sums only this section's grouped lines.
        chunks.Add(e.PrintLine(EscPos.TwoColumns(LocalizedText.Get("TicketTotal", "Total") + ":", EscPos.FormatAmount(lines.Sum(l => l.ValueCents * l.Count)))));
        chunks.Add(e.PrintLine(EscPos.Separator()));
    }
}

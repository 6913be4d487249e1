/*
 * Edits the application's connection, display and printing settings. The constructor copies the
 * current values from `App.Default` into fields, and the properties expose them for binding with
 * change notification. `Save` writes them all back and persists them once. The printer choices
 * come from the local and connected print queues, with an empty "no printer" entry first, and the
 * configured printer is kept in the list even when no queue matches it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using PrideVia.Properties;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>ViewModel da janela de Definições.</summary>
public sealed class SettingsViewModel : ViewModelBase
{
    private string _host = App.Default.host;
    private string _protocol = App.Default.protocol;
    private bool _showFullscreen = App.Default.show_background;
    private bool _printTickets = App.Default.print_tickets;
    /// <summary>
    /// A null stored name becomes empty. The constructor's length check and the leading empty entry
    /// in `Printers` both rely on empty meaning "no printer".
    /// </summary>
    private string _printerName = App.Default.printer_name ?? string.Empty;

    public IReadOnlyList<string> Protocols { get; } = ["http", "https"];

    /// <summary>Printer options (none first). The configured printer is always listed.</summary>
    public IReadOnlyList<string> Printers { get; }

    public SettingsViewModel()
    {
        // `LoadPrinters` returns a new mutable list, so the constructor can append to it and
        // insert into it before publishing it as `Printers`.
        var printers = LoadPrinters();
        if (_printerName.Length > 0)
        {
            // Matches ignoring case, then takes the queue's own spelling. The selected value then
            // equals a list entry exactly: a configured "hp laser" becomes "HP Laser".
            var match = printers.FirstOrDefault(name => string.Equals(name, _printerName, System.StringComparison.OrdinalIgnoreCase));
            // A configured printer with no matching queue is appended after the sorted names, so
            // the saved choice is still shown and selectable.
            if (match is null)
                printers.Add(_printerName);
            else
                _printerName = match;
        }

        // The empty entry goes in after matching, so it never takes part in the name lookup. It is
        // the item an empty `PrinterName` selects.
        printers.Insert(0, string.Empty);
        Printers = printers;
    }

    public string Title => LocalizedText.Get(nameof(Resources.WpfSettings));
    public string IpAddressText => LocalizedText.Get(nameof(Resources.WpfIpAddress));
    public string ProtocolText => LocalizedText.Get(nameof(Resources.WpfProtocol));
    public string ShowFullscreenText => LocalizedText.Get(nameof(Resources.WpfShowFullscreen));
    public string PrintTicketsText => LocalizedText.Get(nameof(Resources.SettingsPrintTickets));
    public string PrinterText => LocalizedText.Get(nameof(Resources.SettingsPrinter));
    public string AcceptText => LocalizedText.Get(nameof(Resources.WpfAccept));
    public string CancelText => LocalizedText.Get(nameof(Resources.WpfCancel));

    public string Host
    {
        get => _host;
        set => SetProperty(ref _host, value);
    }

    public string Protocol
    {
        get => _protocol;
        set => SetProperty(ref _protocol, value);
    }

    public bool ShowFullscreen
    {
        get => _showFullscreen;
        set => SetProperty(ref _showFullscreen, value);
    }

    public bool PrintTickets
    {
        get => _printTickets;
        set => SetProperty(ref _printTickets, value);
    }

    public string PrinterName
    {
        get => _printerName;
        // A null from the view is stored as empty, the same "no printer" value used at load.
        set => SetProperty(ref _printerName, value ?? string.Empty);
    }

    /// <summary>Persists the dialog values.</summary>
    public void Save()
    {
        // Only the host is trimmed. All values are assigned before the single `Save` call, which
        // persists them together.
        App.Default.host = Host.Trim();
        App.Default.protocol = Protocol;
        App.Default.show_background = ShowFullscreen;
        App.Default.print_tickets = PrintTickets;
        App.Default.printer_name = PrinterName;
        App.Default.Save();
    }

    /// <summary>
    /// Reads the full names of local and connected queues, drops blank names, and keeps the first
    /// of any names that differ only by case. It then sorts them case-insensitively in the current
    /// culture. Any exception gives an empty list, so the dialog still opens.
    /// </summary>
    private static List<string> LoadPrinters()
    {
        try
        {
            using var server = new LocalPrintServer();
            using var queues = server.GetPrintQueues(
                new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

            return queues.Select(queue => queue.FullName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
        catch
        {
            return new List<string>();
        }
    }
}

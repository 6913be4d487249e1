/*
 * Turns the dispensable inventory into one pick per denomination, lets the operator change those
 * picks and sends them to the device in a single collect request. StartAsync must run first: it
 * obtains an inventory and fills Denominations, and FillPercentage, SelectDenominationAsync and
 * CollectAsync then work only on that list. CollectAsync saves the pieces each denomination will
 * leave behind, so the next window's starting picks follow from this one. The outcome is reported
 * through the CloseRequested or ErrorOccurred events, and the view model never throws it.
 */
using System.Collections.ObjectModel;
using JalbeNo;
using Microsoft.Extensions.Logging;
using PrideVia.Data;
using PrideVia.Printing;
using PrideVia.Properties;
using PrideVia.Solneren;
using PrideVia.UI.Wpf.Services;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// Collects what is dispensable (as 013's collect form): each denomination starts with what its keep_&lt;value&gt;
/// setting leaves, a preset takes a percentage of every one, a denomination's button asks for its pieces; the
/// collect goes to the saved destination (collect_destination). With autoCollect it collects as soon as it starts.
/// </summary>
public sealed class CollectViewModel : ViewModelBase, IDisposable
{
    private readonly ISolnerenSessionManager _sessionManager;
    private readonly IWpfDialogService _dialogs;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    private readonly ILogger _logger;
    /// <summary>
    /// When true, StartAsync collects the initial picks without waiting for the operator.
    /// </summary>
    private readonly bool _autoCollect;
    /// <summary>
    /// This may be supplied by the caller. When it is null, StartAsync waits for the session to
    /// publish an inventory.
    /// </summary>
    private InventoryModel? _inventory;
    private bool _isBusy;

    public CollectViewModel(ISolnerenSessionManager sessionManager, IWpfDialogService dialogs, TicketPrinter ticketPrinter, TransactionJournal journal,
        ILogger logger, bool autoCollect, InventoryModel? inventory)
    {
        _sessionManager = sessionManager;
        _dialogs = dialogs;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
        _logger = logger;
        _autoCollect = autoCollect;
        _inventory = inventory;
    }

    public event EventHandler<bool>? CloseRequested;
    public event EventHandler<string>? ErrorOccurred;

    public ObservableCollection<DenominationItemViewModel> Denominations { get; } = new();

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public async Task StartAsync()
    {
        // The session's inventory is taken only when the wait, which lasts at most five seconds,
        // reports success.
        if (_inventory == null && await _sessionManager.WaitForInventoryAsync(TimeSpan.FromSeconds(5)))
            _inventory = _sessionManager.CurrentInventory;
        // With no inventory the list stays empty, and an auto-collect does not run.
        if (_inventory == null)
        {
            ErrorOccurred?.Invoke(this, LocalizedText.Get("DeviceConnectionErrorMessage"));
            return;
        }
        // Values are listed from the highest to the lowest.
        foreach (var denomination in _inventory.DispensableDenominations.OrderByDescending(d => d.Value))
        {
            // A missing or non-integer keep setting counts as 0. For example, Count 20 with keep 5
            // picks 15, and Count 3 with keep 5 gives -2, which Math.Max raises to 0.
            var keep = App.Default[$"keep_{denomination.Value}"] is int saved ? saved : 0;
            Denominations.Add(new DenominationItemViewModel(denomination.Value, denomination.Count, denomination.Status)
            {
                Picked = Math.Max(0, denomination.Count - keep),
            });
        }
        // If every pick is zero, CollectAsync returns at once, so the window neither closes nor
        // shows an error.
        if (_autoCollect)
            await CollectAsync();
    }

    /// <summary>Picks that percentage of every denomination's pieces.</summary>
    public void FillPercentage(int percentage)
    {
        // Integer division truncates the result. For example, 7 pieces at 50 percent gives 350 /
        // 100 = 3.
        foreach (var denomination in Denominations)
            denomination.Picked = denomination.Count * percentage / 100;
    }

    public async Task SelectDenominationAsync(DenominationItemViewModel denomination)
    {
        // The dialog starts from the current pick, with Count as its limit. A cancelled dialog
        // returns null and leaves the pick as it was.
        var pieces = await _dialogs.PickIntegerAsync(Language.AskQtyTitle, $"{Language.AskQtyLabel} ({denomination.ValueText})", denomination.Picked, denomination.Count);
        if (pieces is int picked)
            denomination.Picked = Math.Min(picked, denomination.Count);
    }

    public async Task CollectAsync()
    {
        // Only denominations with a pick above zero are sent, each as its value in cents and its
        // number of pieces.
        var denominations = Denominations.Where(d => d.Picked > 0).Select(d => SolnerenClient.EuroPieces(d.ValueCents, d.Picked)).ToArray();
        // When nothing is picked, no settings are written and IsBusy is never set.
        if (denominations.Length == 0) return;
        IsBusy = true;
        // Each denomination's keep setting becomes what the collect leaves, for example Count 20
        // minus Picked 15 gives 5. An unpicked denomination keeps its whole Count. The settings
        // are saved before the device answers, so they are saved even if the collect then fails.
        foreach (var denomination in Denominations)
            App.Default[$"keep_{denomination.ValueCents}"] = denomination.Count - denomination.Picked;
        App.Default.Save();
        string? result = null;
        var ticket = new TicketData(LocalizedText.Get("WpfCollect"));
        try
        {
            // A saved value of 3 is sent as 3, and any other value is sent as 1.
            var destination = App.Default.collect_destination == 3 ? 3 : 1;
            var response = (await _sessionManager.Client.Collect(destination, 0, 0, denominations)).CollectResponse;
            result = response.result;
            var collected = ticket.AddSection(LocalizedText.Get("TicketCollected"), "collected");
            // A reply without cash records an empty section.
            foreach (var cash in response.Cash ?? [])
                collected.Add(cash);
            // Journal writing and printing run off the UI thread. The journal marks the collect as
            // successful only for result "0".
            await Task.Run(() =>
            {
                _journal.Record(TransactionOperations.Collect, result, result == "0", ticket, collected.TotalCents);
                if (_ticketPrinter.Enabled) _ticketPrinter.PrintTicket(ticket);
            });
        }
        catch (Exception ex)
        {
            // If the exception comes after the device answered, result keeps that answer, so a "0"
            // still closes the window.
            _logger.LogError(ex, "Collect failed");
        }
        // Busy is cleared on every path, including after a caught exception.
        IsBusy = false;
        if (result == "0")
            CloseRequested?.Invoke(this, true);
        else
            ErrorOccurred?.Invoke(this, result == null ? Language.Error : $"{SolnerenStatusCodes.GetTranslatedResultStatus(result)} ({result})");
    }

    public void Close() => CloseRequested?.Invoke(this, false);

    /// <summary>
    /// The view model subscribes to no events, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}

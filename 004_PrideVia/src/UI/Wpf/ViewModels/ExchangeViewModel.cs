/*
 * Builds exchange change from the dispensable inventory. Each click adds one piece, or a greedy
 * fill adds pieces, and a payout is allowed only when the picks sum exactly to the amount
 * deposited. Start subscribes to inventory updates, and those updates are marshalled to the
 * creating thread so that Denominations changes only there. DispenseAsync and CancelAsync both end
 * in PayOutAsync, which sends a single cash-out, journals it and prints it, then either closes the
 * window or shows the device's status. Dispose removes the subscription.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using JalbeNo;
using Microsoft.Extensions.Logging;
using PrideVia.Data;
using PrideVia.Printing;
using PrideVia.Properties;
using PrideVia.Solneren;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// Pays an amount the customer put in back in the denominations the operator picks (as 013's exchange form): each
/// denomination adds one piece of what is dispensable, AutoFill completes the rest from the largest down, Dispense
/// pays the picked pieces once they make the amount; Cancel gives the deposit back when asked to.
/// </summary>
public sealed class ExchangeViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// The dispatcher is captured at construction, so the view model must be created on the UI
    /// thread that binds to it.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private readonly ISolnerenSessionManager _sessionManager;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    private readonly ILogger _logger;
    private readonly CashType _deposited;
    private readonly bool _dispenseOnCancel;
    private readonly int _amountCents;
    private string _status = LocalizedText.Get("ExchangeIdle");
    private bool _isBusy;
    private bool _disposed;

    public ExchangeViewModel(ISolnerenSessionManager sessionManager, TicketPrinter ticketPrinter, TransactionJournal journal, ILogger logger,
        decimal amount, CashType deposited, bool dispenseOnCancel)
    {
        _sessionManager = sessionManager;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
        _logger = logger;
        // The amount is truncated to whole cents. For example, 12.345 becomes 1234.
        _amountCents = (int)(amount * 100);
        _deposited = deposited;
        _dispenseOnCancel = dispenseOnCancel;
    }

    public event EventHandler<bool>? CloseRequested;

    public ObservableCollection<DenominationItemViewModel> Denominations { get; } = new();

    public string AmountText => LocalizedText.FormatCurrency(_amountCents / 100m);

    public string PickedText => LocalizedText.FormatCurrency(PickedCents / 100m);

    /// <summary>
    /// The picks must equal the amount exactly, and a zero amount can never be dispensed.
    /// </summary>
    public bool CanDispense => !IsBusy && PickedCents == _amountCents && _amountCents > 0;

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        // CanDispense depends on IsBusy, so a change of busy state also refreshes it.
        private set { if (SetProperty(ref _isBusy, value)) OnPropertyChanged(nameof(CanDispense)); }
    }

    /// <summary>
    /// This is recomputed from every pick. For example, 2 × 500 + 1 × 200 gives 1200.
    /// </summary>
    private int PickedCents => Denominations.Sum(d => d.ValueCents * d.Picked);

    public void Start()
    {
        // Subscribing before reading the current inventory means an update that arrives in between
        // still reaches Fill.
        _sessionManager.InventoryUpdated += OnInventoryUpdated;
        if (_sessionManager.CurrentInventory is { } inventory)
            Fill(inventory);
    }

    private void OnInventoryUpdated(object? sender, InventoryModel inventory) => _dispatcher.BeginInvoke(() => Fill(inventory));

    /// <summary>
    /// Fill merges the new inventory into the list. New values are added, and existing items only
    /// get a fresh Count while their picks stay as they were.
    /// </summary>
    private void Fill(InventoryModel inventory)
    {
        foreach (var denomination in inventory.DispensableDenominations.OrderByDescending(d => d.Value))
        {
            var item = Denominations.FirstOrDefault(d => d.ValueCents == denomination.Value);
            if (item == null)
                Denominations.Add(new DenominationItemViewModel(denomination.Value, denomination.Count, denomination.Status));
            else
                item.Count = denomination.Count;
        }
    }

    public Task SelectDenominationAsync(DenominationItemViewModel denomination)
    {
        // A piece is added only when there is a piece left and the total stays within the amount.
        // For example, with amount 1000 and 800 picked, a 500 click would reach 1300 and is
        // ignored.
        if (!IsBusy && denomination.Picked < denomination.Count && PickedCents + denomination.ValueCents <= _amountCents)
            denomination.Picked++;
        // The status and totals refresh even when no piece was added.
        Picked();
        return Task.CompletedTask;
    }

    public void AutoFill()
    {
        // Starting from the current picks, each value takes as many pieces as fit, largest first.
        // For amount 1700 with one 1000, two 500 and five 200: 1000, 1500, the second 500 would
        // reach 2000 and is skipped, then 200 gives 1700. If no combination fits exactly,
        // CanDispense stays false.
        foreach (var denomination in Denominations.OrderByDescending(d => d.ValueCents))
        {
            while (denomination.Picked < denomination.Count && PickedCents + denomination.ValueCents <= _amountCents)
                denomination.Picked++;
        }
        Picked();
    }

    private void Picked()
    {
        Status = LocalizedText.Get("ExchangeActionSelectDenom");
        OnPropertyChanged(nameof(PickedText));
        OnPropertyChanged(nameof(CanDispense));
    }

    public Task DispenseAsync()
    {
        var denominations = Denominations.Where(d => d.Picked > 0).Select(d => SolnerenClient.EuroPieces(d.ValueCents, d.Picked)).ToArray();
        return PayOutAsync(denominations, TransactionOperations.Exchange, true);
    }

    public Task CancelAsync()
    {
        // Only when requested, the exact deposited denominations are paid back as a cash-out
        // instead of an exchange. Otherwise the window simply closes with false.
        if (_dispenseOnCancel && _deposited?.Denomination != null)
            return PayOutAsync(_deposited.Denomination, TransactionOperations.CashOut, false);
        CloseRequested?.Invoke(this, false);
        return Task.CompletedTask;
    }

    private async Task PayOutAsync(DenominationType[] denominations, string operation, bool exchange)
    {
        IsBusy = true;
        Status = LocalizedText.Get(exchange ? "ExchangeActionExchange" : "WpfOperationInProgress");
        string? result = null;
        var ticket = new TicketData(LocalizedText.Get(exchange ? "WpfExchange" : "WpfDispense"));
        try
        {
            // One cash-out carries every denomination. The dispensed section is filled from the
            // cash the device reports.
            var response = (await _sessionManager.Client.CashOut(denominations)).CashoutResponse;
            result = response.result;
            ticket.AddSection(LocalizedText.Get("TicketDispensed"), "dispensed").Add(response.Cash);
            await Task.Run(() =>
            {
                // Journal writing and printing run off the UI thread, and only result "0" is
                // recorded as a success.
                _journal.Record(operation, result, result == "0", ticket);
                if (_ticketPrinter.Enabled) _ticketPrinter.PrintTicket(ticket);
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exchange dispense failed");
        }
        IsBusy = false;
        if (result == "0")
        {
            // The close flag is true for a completed exchange and false for a refund made on
            // cancel.
            CloseRequested?.Invoke(this, exchange);
            return;
        }
        // On failure the window stays open, with the device status, or the generic error when
        // there was no answer, so the operator can retry.
        Status = result == null ? Language.Error : $"{SolnerenStatusCodes.GetTranslatedResultStatus(result)} ({result})";
    }

    public void Dispose()
    {
        // A second Dispose returns here, so the handler is removed only once.
        if (_disposed) return;
        _disposed = true;
        _sessionManager.InventoryUpdated -= OnInventoryUpdated;
    }
}

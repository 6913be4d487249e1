using PrideVia.Solneren;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Services;

/// <summary>
/// Starts WPF windows for device operations.
/// </summary>
public interface IWpfOperationDialogService
{
    /// <summary>Shows connection progress; connectAsync reports progress text.</summary>
    Task<bool> ShowConnectionProgressAsync(Func<IProgress<string>, Task<bool>> connectAsync);

    /// <summary>Shows the deposit dialog.</summary>
    Task<bool> ShowDepositAsync(decimal amount);

    /// <summary>Shows the dispense dialog.</summary>
    Task<bool> ShowDispenseAsync(decimal amount);

    /// <summary>Shows the cash-in dialog and returns its result.</summary>
    Task<CashInDialogResult> ShowCashInAsync();

    /// <summary>Shows the replenishment dialog for the given origin.</summary>
    Task<bool> ShowReplenishmentAsync(int origin);

    /// <summary>Shows the exchange dialog.</summary>
    Task<bool> ShowExchangeAsync(decimal amount, JalbeNo.CashType cash, bool dispenseOnCancel);

    /// <summary>Shows the collect dialog.</summary>
    Task<bool> ShowCollectAsync(bool autoCollect, InventoryModel? inventory, bool showBackground = false);

    /// <summary>Shows the collect hand-over dialog.</summary>
    Task<CollectHandOverResult> ShowCollectHandOverAsync(bool notesInCassette, bool showBackground = false);

    /// <summary>Shows the main window.</summary>
    Task ShowMainAsync(bool showBackground, BackofficePermissions permissions);

    /// <summary>Shows the history view.</summary>
    Task ShowHistoryAsync();
}

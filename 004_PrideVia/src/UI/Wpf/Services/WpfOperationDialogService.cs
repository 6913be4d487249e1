/*
 * Opens each back-office operation window as a modal dialog through the UI host. Each Show method
 * passes a factory rather than a window, so ShowDialogAsync creates the window and its view model,
 * and WpfDialogService.Prepare runs on the window before it is shown. The injected services,
 * printers, journal and repository are handed on to the view models. Results come back as the
 * dialog's true or false. For cash-in and hand-over, they are values read from the window's view
 * model after it closes.
 */
using System.Windows;
using Microsoft.Extensions.Logging;
using PrideVia.Data;
using PrideVia.Printing;
using PrideVia.Solneren;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;
using PrideVia.UI.Wpf.Views;

namespace PrideVia.UI.Wpf.Services;

/// <summary>
/// Shows the operation windows on the UI host (013's form factory): each window gets its view model, built on the UI
/// thread, and the shared dialog chrome.
/// </summary>
public sealed class WpfOperationDialogService : IWpfOperationDialogService
{
    private readonly IWpfUiHost _uiHost;
    private readonly ISolnerenSessionManager _sessionManager;
    /// <summary>
    /// Must be a WpfDialogService at run time: ShowAsync casts it to call Prepare, and any other
    /// implementation throws InvalidCastException.
    /// </summary>
    private readonly IWpfDialogService _dialogs;
    private readonly IAppState _appState;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    private readonly TransactionLogRepository _repository;
    private readonly TransactionReportPrinter _reportPrinter;
    private readonly InventoryPrinter _inventoryPrinter;
    private readonly WpfWindowOptions _windowOptions;
    private readonly ILoggerFactory _loggers;

    public WpfOperationDialogService(IWpfUiHost uiHost, ISolnerenSessionManager sessionManager, IWpfDialogService dialogs, IAppState appState,
        TicketPrinter ticketPrinter, TransactionJournal journal, TransactionLogRepository repository, TransactionReportPrinter reportPrinter,
        InventoryPrinter inventoryPrinter, WpfWindowOptions windowOptions, ILoggerFactory loggers)
    {
        _uiHost = uiHost;
        _sessionManager = sessionManager;
        _dialogs = dialogs;
        _appState = appState;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
        _repository = repository;
        _reportPrinter = reportPrinter;
        _inventoryPrinter = inventoryPrinter;
        _windowOptions = windowOptions;
        _loggers = loggers;
    }

    /// <summary>
    /// Each view model gets a new logger named after its own type.
    /// </summary>
    private ILogger Logger<T>() => _loggers.CreateLogger<T>();

    /// <summary>Shows the window as a dialog with the shared dialogs' chrome, owner and placement.</summary>
    private async Task<bool> ShowAsync(Func<Window> window) => await _uiHost.ShowDialogAsync(() => ((WpfDialogService)_dialogs).Prepare(window())) == true;

    /// <summary>
    /// ShowAsync turns the dialog's nullable result into a bool: only true counts, so closing
    /// without a result reads as false.
    /// </summary>
    public Task<bool> ShowConnectionProgressAsync(Func<IProgress<string>, Task<bool>> connectAsync) =>
        ShowAsync(() => new ConnectionProgressWindow(new ConnectionProgressViewModel(connectAsync)));

    /// <summary>
    /// Deposit and dispense share one window and view model. The kind decides the operation, and
    /// the amount is passed through unchanged.
    /// </summary>
    public Task<bool> ShowDepositAsync(decimal amount) => ShowAsync(() => new PaymentOperationWindow(new PaymentOperationViewModel(
        _sessionManager.Client, Logger<PaymentOperationViewModel>(), _ticketPrinter, _journal, PaymentOperationKind.Deposit, amount)));

    public Task<bool> ShowDispenseAsync(decimal amount) => ShowAsync(() => new PaymentOperationWindow(new PaymentOperationViewModel(
        _sessionManager.Client, Logger<PaymentOperationViewModel>(), _ticketPrinter, _journal, PaymentOperationKind.Dispense, amount)));

    public async Task<CashInDialogResult> ShowCashInAsync()
    {
        CashInWindow? window = null;
        // The factory stores the window it creates, so its view model can be read after the dialog
        // closes.
        var done = await ShowAsync(() => window = new CashInWindow(new CashInViewModel(_sessionManager.Client, Logger<CashInViewModel>(), _ticketPrinter, _journal)));
        // A result needs both a true close and DepositedCash set. Otherwise the amount is 0 and
        // the cash is null, so callers should check the cash before using it.
        return done && window!.ViewModel.DepositedCash != null
            ? new CashInDialogResult(window.ViewModel.DepositedAmount, window.ViewModel.DepositedCash)
            : new CashInDialogResult(0, null!);
    }

    public Task<bool> ShowReplenishmentAsync(int origin) => ShowAsync(() => new ReplenishmentWindow(new ReplenishmentViewModel(
        _sessionManager.Client, Logger<ReplenishmentViewModel>(), _ticketPrinter, _journal, origin)));

    public Task<bool> ShowExchangeAsync(decimal amount, JalbeNo.CashType cash, bool dispenseOnCancel) => ShowAsync(() => new ExchangeWindow(new ExchangeViewModel(
        _sessionManager, _ticketPrinter, _journal, Logger<ExchangeViewModel>(), amount, cash, dispenseOnCancel)));

    /// <summary>
    /// With showBackground, the full-screen background opens before this dialog and closes after
    /// it.
    /// </summary>
    public Task<bool> ShowCollectAsync(bool autoCollect, InventoryModel? inventory, bool showBackground = false) => WithBackground(showBackground, () =>
        ShowAsync(() => new CollectWindow(new CollectViewModel(_sessionManager, _dialogs, _ticketPrinter, _journal, Logger<CollectViewModel>(), autoCollect, inventory))));

    public async Task<CollectHandOverResult> ShowCollectHandOverAsync(bool notesInCassette, bool showBackground = false)
    {
        CollectHandOverWindow? window = null;
        // The dialog's bool is ignored here; the outcome comes from the view model's Result.
        await WithBackground(showBackground, () => ShowAsync(() => window = new CollectHandOverWindow(new CollectHandOverViewModel(
            _sessionManager, _appState, Logger<CollectHandOverViewModel>(), notesInCassette))));
        // If the factory never ran, window stays null and the result is Failed.
        return window?.ViewModel.Result ?? CollectHandOverResult.Failed;
    }

    /// <summary>
    /// MainViewModel receives this service itself, along with the session manager, dialogs, app
    /// state, inventory printer and permissions.
    /// </summary>
    public Task ShowMainAsync(bool showBackground, BackofficePermissions permissions) => WithBackground(showBackground, () =>
        ShowAsync(() => new MainWindow(new MainViewModel(_sessionManager, _dialogs, this, _appState, _inventoryPrinter, Logger<MainViewModel>(), permissions))));

    /// <summary>
    /// History calls ShowAsync directly, so it never shows a background.
    /// </summary>
    public Task ShowHistoryAsync() => ShowAsync(() => new TransactionHistoryWindow(new TransactionHistoryViewModel(_repository, _reportPrinter, Logger<TransactionHistoryViewModel>())));

    /// <summary>With showBackground, a full-screen background stays behind the window while it is shown.</summary>
    private async Task<T> WithBackground<T>(bool showBackground, Func<Task<T>> show)
    {
        Window? background = null;
        if (showBackground)
            await _uiHost.InvokeAsync(() => { background = new FullscreenBackgroundWindow { Topmost = _windowOptions.KeepWindowsOnTop }; background.Show(); });
        // The finally block closes the background even when the dialog throws, so it never stays
        // on screen after an error.
        try
        {
            return await show();
        }
        finally
        {
            // background is null when showBackground was false. Closing also goes through the UI
            // host, because the window belongs to the UI thread.
            if (background != null)
                await _uiHost.InvokeAsync(background.Close);
        }
    }
}

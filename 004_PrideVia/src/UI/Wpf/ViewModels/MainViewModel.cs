/*
 * Mirrors the device session in the main window. Status, inventory and error events from the
 * session manager are marshalled to the UI thread and copied into bindable properties and the
 * Denominations list. Every command goes through RunAsync, which checks the matching permission
 * flag, admits one operation at a time and turns exceptions into ErrorOccurred. Longer flows are
 * passed to the dialog and operation services, and short device commands are checked directly with
 * Check. Start must run before the session's events reach the view model, and Dispose removes
 * those subscriptions.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using PrideVia.Printing;
using PrideVia.Properties;
using PrideVia.Solneren;
using PrideVia.UI.Wpf.Services;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// The back office's main window (013's MainForm): connects, follows the machine's status and inventory, and runs
/// each operation the permissions allow through the dialogs.
/// </summary>
public sealed class MainViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// The dispatcher is captured at construction, and session events are posted back to this
    /// thread.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private readonly ISolnerenSessionManager _sessionManager;
    private readonly IWpfDialogService _dialogs;
    private readonly IWpfOperationDialogService _operations;
    private readonly IAppState _appState;
    private readonly InventoryPrinter _inventoryPrinter;
    private readonly ILogger _logger;
    private readonly BackofficePermissions _permissions;
    /// <summary>
    /// The latest inventory from the session. It is null until the first update arrives.
    /// </summary>
    private InventoryModel? _inventory;
    /// <summary>
    /// The default is 1, the dispensable view. The value indexes InventoryTypes.
    /// </summary>
    private int _inventoryType = 1;
    private string _notesState = "", _coinsState = "", _fccState = "", _totalText = "";
    private bool _isBusy;
    private bool _disposed;

    public MainViewModel(ISolnerenSessionManager sessionManager, IWpfDialogService dialogs, IWpfOperationDialogService operations, IAppState appState,
        InventoryPrinter inventoryPrinter, ILogger logger, BackofficePermissions permissions)
    {
        _sessionManager = sessionManager;
        _dialogs = dialogs;
        _operations = operations;
        _appState = appState;
        _inventoryPrinter = inventoryPrinter;
        _logger = logger;
        _permissions = permissions;
    }

    public event EventHandler<string>? ErrorOccurred;
    public event EventHandler<string>? WarningOccurred;
    public event EventHandler? CloseRequested;

    public ObservableCollection<DenominationItemViewModel> Denominations { get; } = new();

    /// <summary>
    /// The list order matches _inventoryType, and PrintInventoryAsync uses the selected entry as
    /// its print title.
    /// </summary>
    public IReadOnlyList<string> InventoryTypes { get; } = [LocalizedText.Get("WpfInventoryInternal"), LocalizedText.Get("WpfInventoryDispensable"), LocalizedText.Get("WpfInventoryCollected")];

    /// <summary>0 what is inside, 1 what is dispensable, 2 what was collected.</summary>
    public int InventoryType
    {
        get => _inventoryType;
        // Choosing another view rebuilds the list from the stored inventory.
        set { if (SetProperty(ref _inventoryType, value)) ShowInventory(); }
    }

    public string HostText => $"{App.Default.host} ({App.Default.protocol})";
    public string NotesState { get => _notesState; private set => SetProperty(ref _notesState, value); }
    public string CoinsState { get => _coinsState; private set => SetProperty(ref _coinsState, value); }
    public string FccState { get => _fccState; private set => SetProperty(ref _fccState, value); }
    public string TotalText { get => _totalText; private set => SetProperty(ref _totalText, value); }
    public string BillModuleText => $"{Language.BillModule} ({_appState.RBWModel})";
    public string CoinModuleText => $"{Language.CoinModule} ({_appState.RCWModel})";

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public void Start()
    {
        // The handlers are attached before connecting, so the first updates after the connection
        // are not missed.
        _sessionManager.StatusUpdated += OnStatusUpdated;
        _sessionManager.InventoryUpdated += OnInventoryUpdated;
        _sessionManager.ErrorOccurred += OnDeviceError;
        // The task is discarded, but RunAsync catches the operation's exceptions and reports them
        // as events.
        _ = ConnectAsync();
    }

    private void OnStatusUpdated(object? sender, StatusModel status) => _dispatcher.BeginInvoke(() =>
    {
        NotesState = status.NotesState;
        CoinsState = status.CoinsState;
        FccState = status.FccStatus;
        // Empty model or version strings keep the value stored earlier in the shared app state.
        if (status.RBWModel.Length > 0) _appState.RBWModel = status.RBWModel;
        if (status.RCWModel.Length > 0) _appState.RCWModel = status.RCWModel;
        if (status.RomVersion.Length > 0) _appState.RomVersion = status.RomVersion;
        OnPropertyChanged(nameof(BillModuleText));
        OnPropertyChanged(nameof(CoinModuleText));
    });

    private void OnInventoryUpdated(object? sender, InventoryModel inventory) => _dispatcher.BeginInvoke(() =>
    {
        _inventory = inventory;
        ShowInventory();
    });

    private void OnDeviceError(object? sender, ErrorModel error) =>
        _dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, $"{error.DefaultErrorMsg} ({error.ErrorCode})"));

    private void ShowInventory()
    {
        if (_inventory == null) return;
        var (denominations, total) = ShownInventory(_inventory);
        // The list is rebuilt rather than merged, in ascending value order. A total of 12345 cents
        // shows as 123.45.
        Denominations.Clear();
        foreach (var denomination in denominations.OrderBy(d => d.Value))
            Denominations.Add(new DenominationItemViewModel(denomination.Value, denomination.Count, denomination.Status));
        TotalText = LocalizedText.FormatCurrency(total / 100m);
    }

    /// <summary>The denominations and total of the inventory view chosen.</summary>
    private (List<DenominationModel> Denominations, int TotalCents) ShownInventory(InventoryModel inventory) => _inventoryType switch
    {
        0 => (inventory.InternalDenominations, inventory.TotalCentsInternal),
        2 => (inventory.CollectedDenominations, inventory.TotalCentsCollected),
        _ => (inventory.DispensableDenominations, inventory.TotalCentsDispensable),
    };

    /// <summary>Runs one operation at a time; a failure is shown, not thrown.</summary>
    private async Task RunAsync(bool allowed, Func<Task> operation)
    {
        // The permission is checked before the busy check, so a forbidden command always warns.
        if (!allowed)
        {
            WarningOccurred?.Invoke(this, LocalizedText.Get("WpfOperationNotAllowed"));
            return;
        }
        // While another operation runs, a new command is dropped silently.
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            await operation();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Operation failed");
            ErrorOccurred?.Invoke(this, ex.Message);
        }
        finally
        {
            // Busy is cleared even when the operation throws, so later commands are not blocked.
            IsBusy = false;
        }
    }

    /// <summary>Shows the device's answer when it is not "0".</summary>
    private void Check(string result)
    {
        // Only "0" counts as success. Any other code is shown with its translated text.
        if (result != "0")
            ErrorOccurred?.Invoke(this, $"{SolnerenStatusCodes.GetTranslatedResultStatus(result)} ({result})");
    }

    /// <summary>
    /// Connecting needs no permission. A false result from the session raises the connection error.
    /// </summary>
    public Task ConnectAsync() => RunAsync(true, async () =>
    {
        if (!await _sessionManager.EnsureConnectedAsync())
            ErrorOccurred?.Invoke(this, LocalizedText.Get("DeviceConnectionErrorMessage"));
    });

    public Task ResetAsync() => RunAsync(_permissions.Maintenance, async () => Check((await _sessionManager.Client.Reset()).ResetResponse.result));

    public Task RestartAsync() => RunAsync(_permissions.Maintenance, async () => Check((await _sessionManager.Client.PowerControl(1)).PowerControlResponse1.result));

    public Task ShutdownAsync() => RunAsync(_permissions.Maintenance, async () => Check((await _sessionManager.Client.PowerControl(0)).PowerControlResponse1.result));

    public Task DepositAsync() => RunAsync(_permissions.Deposit, async () =>
    {
        // A cancelled dialog returns null, and null is not greater than zero, so nothing opens.
        var amount = await _dialogs.PickDecimalAsync(LocalizedText.Get("WpfDeposit"), Language.DepositAmount, 0, 0);
        if (amount > 0)
            await _operations.ShowDepositAsync(amount.Value);
    });

    public Task DispenseAsync() => RunAsync(_permissions.Dispense, async () =>
    {
        // The limit is the whole dispensable total in currency units, or 0 before any inventory
        // arrives.
        var max = (_inventory?.TotalCentsDispensable ?? 0) / 100m;
        var amount = await _dialogs.PickDecimalAsync(LocalizedText.Get("WpfDispense"), Language.DispenseAmount, max, max);
        if (amount > 0)
            await _operations.ShowDispenseAsync(amount.Value);
    });

    /// <summary>Pays pieces of one denomination; only from the dispensable view, as far as that denomination goes.</summary>
    public Task DispenseDenominationAsync(DenominationItemViewModel denomination) => RunAsync(_permissions.Dispense, async () =>
    {
        // Denomination payouts are offered only from the dispensable view.
        if (_inventoryType != 1)
        {
            ErrorOccurred?.Invoke(this, Language.CannotDispenseFromThisInventory);
            return;
        }
        // For example, 3 pieces of 2000 cents give a maximum of 60.00.
        var max = denomination.Count * denomination.ValueCents / 100m;
        if (max == 0)
        {
            ErrorOccurred?.Invoke(this, Language.CannotDispenseDenomination);
            return;
        }
        var amount = await _dialogs.PickDecimalAsync(LocalizedText.Get("WpfDispense"), Language.DispenseAmount, max, max);
        if (amount > 0)
            Check((await _sessionManager.Client.CashOut(denomination.ValueCents, (int)(amount.Value * 100 / denomination.ValueCents))).CashoutResponse.result);
    });

    public Task ExchangeAsync() => RunAsync(_permissions.Exchange, async () =>
    {
        var cashIn = await _operations.ShowCashInAsync();
        // A cancelled cash-in, or one with no cash, ends the exchange.
        if (cashIn.Amount <= 0 || cashIn.Cash == null) return;
        var mode = await _dialogs.SelectExchangeModeAsync();
        // Mode 1 pays the deposited amount as a plain dispense. Mode 2 opens the exchange window
        // and pays the deposit back if it is cancelled. Any other mode does nothing.
        if (mode == 1)
            await _operations.ShowDispenseAsync(cashIn.Amount);
        else if (mode == 2)
            await _operations.ShowExchangeAsync(cashIn.Amount, cashIn.Cash, true);
    });

    public Task ReplenishAsync() => RunAsync(_permissions.Replenish, async () =>
    {
        var origin = await _dialogs.SelectReplenishmentOriginAsync();
        if (origin > 0)
            await _operations.ShowReplenishmentAsync(origin);
    });

    /// <summary>
    /// The current inventory is passed on so that the collect window does not have to wait for one,
    /// and it does not auto-collect.
    /// </summary>
    public Task CollectAsync() => RunAsync(_permissions.Collect, () => _operations.ShowCollectAsync(false, _inventory));

    public Task UnlockAsync() => RunAsync(_permissions.LockUnits, async () =>
    {
        var unit = await _dialogs.SelectUnlockDeviceAsync();
        // Unit 2 on an RCW-50 uses its own unlock call. Any other positive unit uses the generic
        // unlock.
        if (unit == 2 && _appState.RCWModel == "RCW-50")
            Check((await _sessionManager.Client.UnlockRCW50()).CollectResponse.result);
        else if (unit > 0)
            Check((await _sessionManager.Client.UnlockUnit(unit)).UnLockUnitResponse.result);
    });

    public Task LockAsync() => RunAsync(_permissions.LockUnits, async () =>
    {
        var unit = await _dialogs.SelectLockDeviceAsync();
        if (unit > 0)
            Check((await _sessionManager.Client.LockUnit(unit)).LockUnitResponse.result);
    });

    public Task SettingsAsync() => RunAsync(_permissions.Settings, async () =>
    {
        // Only saved settings refresh the host text.
        if (await _dialogs.ShowSettingsAsync())
            OnPropertyChanged(nameof(HostText));
    });

    public Task HistoryAsync() => RunAsync(true, () => _operations.ShowHistoryAsync());

    public Task PrintInventoryAsync() => RunAsync(true, async () =>
    {
        if (_inventory == null) return;
        var (denominations, total) = ShownInventory(_inventory);
        // Printing runs off the UI thread. A false result becomes a warning rather than an error.
        if (!await Task.Run(() => _inventoryPrinter.Print(InventoryTypes[_inventoryType], denominations, total)))
            WarningOccurred?.Invoke(this, LocalizedText.Get("WpfPrintFailed"));
    });

    public void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    public void Dispose()
    {
        // A second Dispose returns here, so each handler is removed only once.
        if (_disposed) return;
        _disposed = true;
        _sessionManager.StatusUpdated -= OnStatusUpdated;
        _sessionManager.InventoryUpdated -= OnInventoryUpdated;
        _sessionManager.ErrorOccurred -= OnDeviceError;
    }
}

/*
 * Runs a cash-collect hand-over: unlocks the note cassette and, on an RCW-50, the COFT, waits for
 * the operator to empty them, then locks the notes again. StartAsync drives HandOverAsync, which
 * sends each unit command through RunUnitCommandAsync after waiting for the FCC to leave its
 * settling states, and waits in WaitForRemovalAsync. That wait reads the inventory and status that
 * the session events store through the dispatcher, and polls the FCC state itself. Close or
 * Dispose cancels the wait, which abandons the hand-over and leaves unlocked modules unlocked.
 */
using System.ServiceModel;
using System.Windows.Threading;
using PrideVia.Solneren;
using PrideVia.Solneren.JalbeNo;
using PrideVia.Properties;
using Microsoft.Extensions.Logging;

namespace PrideVia.UI.Wpf.ViewModels;

public sealed class CollectHandOverViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// FCC states in which a collect is still being processed. Unit commands wait for them to
    /// pass, bounded by <see cref="CollectSettleTimeout"/>.
    /// </summary>
    private static readonly string[] CollectSettlingStates = ["12", "19"];

    /// <summary>
    /// Shared by the settle wait and the COFT inventory retry; both poll every 500 ms, so about 60
    /// reads before giving up.
    /// </summary>
    private static readonly TimeSpan CollectSettleTimeout = TimeSpan.FromSeconds(30);

    private readonly ISolnerenSessionManager _sessionManager;
    private readonly IAppState _appState;
    private readonly ILogger _logger;
    /// <summary>
    /// Captured on the constructing thread; the session events may arrive elsewhere and are
    /// marshalled back through it.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private readonly bool _notesInCassette;

    private bool _disposed;
    /// <summary>
    /// Starts true so the view shows work in progress from construction; only the finally block in
    /// StartAsync clears it.
    /// </summary>
    private bool _isBusy = true;
    private string _status = LocalizedText.Get("OperationInProgress");
    private string _removalPrompt = string.Empty;
    /// <summary>
    /// Set only while WaitForRemovalAsync runs, so Close and Dispose have something to cancel only
    /// during the removal wait.
    /// </summary>
    private CancellationTokenSource? _removalWait;

    // Live denominations for the removal watch: the hand-over has to keep reading them, the
    // session pump writes into them from the dispatcher.
    private InventoryModel? _inventory;
    private StatusModel? _lastStatus;
    /// <summary>
    /// Counts inventory updates received since construction; the removal wait compares it against a
    /// snapshot to tell fresh reads from stale ones.
    /// </summary>
    private int _inventoryReads;

    public CollectHandOverViewModel(
        ISolnerenSessionManager sessionManager,
        IAppState appState,
        ILogger logger,
        bool notesInCassette)
    {
        _sessionManager = sessionManager;
        _appState = appState;
        _logger = logger;
        _notesInCassette = notesInCassette;

        // Seeded from the session so a removal check has data before the first update event
        // arrives.
        _inventory = sessionManager.CurrentInventory;
        _lastStatus = sessionManager.CurrentStatus;
    }

    /// <summary>
    /// The argument is true only when the result is Done; Failed and Abandoned both pass false.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    public event EventHandler<string>? ErrorOccurred;

    public event EventHandler<string>? WarningOccurred;

    public CollectHandOverResult Result { get; private set; } = CollectHandOverResult.Done;

    public string Title => LocalizedText.Get("WpfCollect");

    public string CloseText => LocalizedText.Get("WpfClose");

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public string RemovalPrompt
    {
        get => _removalPrompt;
        private set
        {
            // Dependent properties are raised only on a real change, so repeated equal prompts
            // cause no extra notifications.
            if (!SetProperty(ref _removalPrompt, value))
            {
                return;
            }

            OnPropertyChanged(nameof(ShowRemovalPrompt));
            OnPropertyChanged(nameof(CanClose));
        }
    }

    public bool ShowRemovalPrompt => RemovalPrompt.Length > 0;

    // Closing is only offered while the operator is asked to remove a module; it ends that wait.
    public bool CanClose => ShowRemovalPrompt;

    public async Task StartAsync()
    {
        // Subscribed here and removed only in Dispose, so StartAsync is meant to run once, before
        // Dispose.
        _sessionManager.StatusUpdated += OnStatusUpdated;
        _sessionManager.InventoryUpdated += OnInventoryUpdated;

        try
        {
            Result = await HandOverAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Collect hand-over failed");
            Result = CollectHandOverResult.Failed;
            // Any exception that escapes the hand-over, including the CommunicationException
            // raised on a lost connection, ends as Failed with its message reported.
            ErrorOccurred?.Invoke(this, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }

        _logger.LogInformation("Collect hand-over finished: {Result}", Result);
        // Raised after IsBusy is cleared and on every path, including failure.
        CloseRequested?.Invoke(this, Result == CollectHandOverResult.Done);
    }

    // Cancel button: ends the wait for the operator; whatever has been unlocked up to now stays
    // unlocked and the hand-over is abandoned.
    public void Close()
    {
        // Makes WaitForRemovalAsync return false, which HandOverAsync turns into Abandoned without
        // locking anything.
        _removalWait?.Cancel();
    }

    private async Task<CollectHandOverResult> HandOverAsync()
    {
        var client = _sessionManager.Client;
        var failed = false;
        var rcw50 = _appState.RCWModel == "RCW-50";
        var coftHandedOver = false;

        // FCC may already be waiting for the COFT removal (0x26): the COFT is then handed over
        // without unlocking it again.
        if (rcw50 && await WaitForCollectToSettleAsync("Hand-over") == "26")
        {
            // In this branch the COFT is never unlocked or counted later, and coftHandedOver makes
            // the later COFT step skip it.
            _logger.LogInformation("Collect hand-over: FCC already waiting for the COFT removal, no clear collect needed");

            if (!await WaitForRemovalAsync(notes: false, coft: true))
            {
                _logger.LogWarning("Collect hand-over: window closed before the COFT was emptied");
                return CollectHandOverResult.Abandoned;
            }

            coftHandedOver = true;
        }

        var notesUnlocked = false;
        if (_notesInCassette)
        {
            var error = await RunUnitCommandAsync("Unlock notes", async () =>
                (await client.UnlockUnit(1)).UnLockUnitResponse.result);

            if (error is not null)
            {
                failed = true;
                ErrorOccurred?.Invoke(this, LocalizedText.Format("WpfCollectUnlockFailed", new object[] { LocalizedText.Get("WpfBills"), error }));
            }

            // A failed unlock leaves notesUnlocked false, so the notes are neither waited for nor
            // locked again.
            notesUnlocked = error is null;
        }

        // An empty COFT (module 4084) is not unlocked.
        var coftUnlocked = false;
        if (rcw50 && !coftHandedOver)
        {
            // A null count (read failure or timeout) is not zero, so the COFT is then unlocked
            // anyway; only a counted zero skips it.
            var coftCoins = await CoftCoinCountAsync();
            if (coftCoins == 0)
            {
                _logger.LogInformation("Collect hand-over: COFT empty, not unlocking it");
            }
            else
            {
                var error = await RunUnitCommandAsync("Unlock RCW-50", async () =>
                    (await client.UnlockRCW50()).CollectResponse.result);

                if (error is not null)
                {
                    failed = true;
                    ErrorOccurred?.Invoke(this, LocalizedText.Format("WpfCollectUnlockFailed", new object[] { LocalizedText.Get("WpfCoins"), error }));
                }
                else if (!await CoftRemoval.WaitForRequestAsync(client, _logger))
                {
                    // The unlock succeeded but the COFT was not released for removal, so it is
                    // treated as a failure and not waited for.
                    failed = true;
                    WarningOccurred?.Invoke(this, LocalizedText.Get("WpfCoftNotReleased"));
                }
                else
                {
                    coftUnlocked = true;
                }
            }
        }

        // Nothing left to wait for. For example, with no note cassette and the COFT already handed
        // over, this returns Done.
        if (!notesUnlocked && !coftUnlocked)
        {
            return failed ? CollectHandOverResult.Failed : CollectHandOverResult.Done;
        }

        if (!await WaitForRemovalAsync(notesUnlocked, coftUnlocked))
        {
            _logger.LogWarning("Collect hand-over: window closed before the modules were emptied, not locked");
            return CollectHandOverResult.Abandoned;
        }

        // Only the notes are locked again here; no COFT lock command is sent.
        if (notesUnlocked)
        {
            Status = LocalizedText.Get("OperationInProgress");
            var error = await RunUnitCommandAsync("Lock notes", async () =>
                (await client.LockUnit(1)).LockUnitResponse.result);

            if (error is not null)
            {
                failed = true;
                ErrorOccurred?.Invoke(this, LocalizedText.Format("WpfCollectLockFailed", new object[] { LocalizedText.Get("WpfBills"), error }));
            }
        }

        return failed ? CollectHandOverResult.Failed : CollectHandOverResult.Done;
    }

    private async Task<string?> RunUnitCommandAsync(string name, Func<Task<string>> command)
    {
        // The settle result is ignored: after the timeout the command is sent regardless.
        await WaitForCollectToSettleAsync(name);

        try
        {
            var result = await command();
            _logger.LogInformation("{Command} result: {Result}", name, result);

            // "0" is success and yields null; any other code yields its translated text followed
            // by the raw code, for example "... (5)" for "5".
            return result == "0"
                ? null
                : $"{SolnerenStatusCodes.GetTranslatedResultStatus(result)} ({result})";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Command} failed", name);
            // Exceptions become the returned error text, so callers see a failed command and a
            // thrown one the same way.
            return ex.Message;
        }
    }

    private async Task<string?> WaitForCollectToSettleAsync(string name)
    {
        var deadline = DateTime.UtcNow + CollectSettleTimeout;

        while (true)
        {
            var code = await ReadFccStateAsync();
            // A failed status read (null) also ends the wait, so an unreachable FCC does not hold
            // commands for the full timeout.
            if (code is null || !CollectSettlingStates.Contains(code))
            {
                return code;
            }

            // After the deadline the current state is returned as if settled; callers cannot tell
            // a timeout from a settled state.
            if (DateTime.UtcNow >= deadline)
            {
                _logger.LogWarning("{Command}: FCC still in state {State}, sending it anyway", name, code);
                return code;
            }

            await Task.Delay(500);
        }
    }

    /// <summary>
    /// Waits until the unlocked modules are emptied: no note (value at least 500) left in the
    /// note cassette and FCC out of the COFT removal state (0x26). Returns <c>false</c> when the
    /// wait is cancelled.
    /// </summary>
    private async Task<bool> WaitForRemovalAsync(bool notes, bool coft)
    {
        // Created locally so the finally blocks can dispose of this source even after _removalWait
        // has been cleared or replaced.
        var removalWait = new CancellationTokenSource();
        try
        {
            _removalWait = removalWait;

            // Inventory reads already under way before the unlock may still show the notes:
            // wait for two fresh ones.
            var firstRead = _inventoryReads + 2;

            try
            {
                // Let a collect still being processed settle before watching the COFT.
                if (coft)
                {
                    await WaitForCollectToSettleAsync("Collect");
                }

                while (true)
                {
                    removalWait.Token.ThrowIfCancellationRequested();

                    if (!_sessionManager.IsConnected)
                    {
                        throw new CommunicationException(LocalizedText.Get("DeviceStoppedAnswering"));
                    }

                    // Example: with 7 reads so far firstRead is 9, so the notes stay pending until
                    // two more inventory updates have arrived and the cassette checks empty.
                    var notesPending = notes && (_inventoryReads < firstRead || !NoteCassetteEmptied());
                    // An unreadable state counts as "26", so the COFT stays pending rather than
                    // being reported emptied on a read error.
                    var coftPending = coft && (await ReadFccStateAsync() ?? "26") == "26";

                    if (!notesPending && !coftPending)
                    {
                        _logger.LogInformation("Collect hand-over: modules emptied");
                        return true;
                    }

                    // Pending prompts are joined with a blank line between them; when both are
                    // pending both appear.
                    var prompt = string.Join(Environment.NewLine + Environment.NewLine,
                        new[]
                        {
                            notesPending ? LocalizedText.Get("WpfCollectRemoveNotes") : null,
                            coftPending ? LocalizedText.Get("WpfCollectRemoveCoft") : null
                        }.OfType<string>());

                    // Logging and assigning only on change keeps the once-a-second loop from
                    // flooding the log.
                    if (prompt != RemovalPrompt)
                    {
                        _logger.LogInformation("Collect hand-over: waiting for the operator (note cassette {Notes}, COFT {Coft})", notesPending, coftPending);
                        RemovalPrompt = prompt;
                    }

                    // Cancelling during this delay throws OperationCanceledException, which ends
                    // the loop with false.
                    await Task.Delay(1000, removalWait.Token);
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            finally
            {
                // Clearing the prompt also turns CanClose off, so the close option disappears as
                // soon as the wait ends for any reason.
                _removalWait = null;
                RemovalPrompt = string.Empty;
            }
        }
        finally
        {
            removalWait.Dispose();
        }
    }

    /// <summary>
    /// What is in the COFT (module 4084) right now, or <c>null</c> when it cannot be
    /// determined. An inventory without cash units is read again until the settle timeout.
    /// </summary>
    private async Task<int?> CoftCoinCountAsync()
    {
        var deadline = DateTime.UtcNow + CollectSettleTimeout;

        while (true)
        {
            try
            {
                var units = (await _sessionManager.Client.GetInventory()).InventoryResponse.CashUnits ?? [];
                // Null groups and null units are dropped before counting, so a response that holds
                // only nulls counts as having no cash units and is read again.
                var cashUnits = units.SelectMany(cashUnits => cashUnits?.CashUnit ?? []).Where(unit => unit is not null).ToArray();

                if (cashUnits.Length != 0)
                {
                    // Pieces are summed across all denominations of unit 4084; unparseable counts
                    // add 0. Example: pieces "3", "x" and "2" give 5. Units present but none
                    // numbered 4084 give 0.
                    return cashUnits
                        .Where(unit => unit.unitno == "4084")
                        .SelectMany(unit => unit.Denomination ?? [])
                        .Sum(denomination => int.TryParse(denomination?.Piece, out var pieces) ? pieces : 0);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "COFT inventory read failed");
                // A thrown read gives up at once instead of retrying until the deadline.
                return null;
            }

            if (DateTime.UtcNow >= deadline)
            {
                return null;
            }

            await Task.Delay(500);
        }
    }

    private bool NoteCassetteEmptied()
    {
        // Requires the inventory to have reported cash units; an inventory without them never
        // counts as emptied.
        if (_inventory is { CashUnitsReported: true } &&
            _inventory.CollectedDenominations.Where(denomination => denomination.Value >= 500).Sum(denomination => denomination.Count) == 0)
        {
            // Zero notes counted is only trusted while the note unit reports ready.
            return _lastStatus?.NotesCondition == DeviceCondition.Ready;
        }

        return false;
    }

    private async Task<string?> ReadFccStateAsync()
    {
        try
        {
            // Any exception, including a missing response field, is turned into null by the catch
            // below.
            return (await _sessionManager.Client.GetStatus()).StatusResponse.Status.Code;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "FCC status read failed");
            return null;
        }
    }

    public void Dispose()
    {
        // Dispose is idempotent; a second call does nothing.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Cancelling here lets a running hand-over end as Abandoned rather than keep polling a
        // disposed view model.
        _removalWait?.Cancel();
        _sessionManager.StatusUpdated -= OnStatusUpdated;
        _sessionManager.InventoryUpdated -= OnInventoryUpdated;
    }

    private void OnStatusUpdated(object? sender, StatusModel status)
    {
        // The update runs later on the dispatcher, so it may run after Dispose; the _disposed
        // check drops it then.
        _dispatcher.BeginInvoke(() =>
        {
            if (_disposed)
            {
                return;
            }

            _lastStatus = status;

            // While the operator is asked to remove a module, the FCC status line is shown.
            if (ShowRemovalPrompt)
            {
                Status = status.FccStatus;
            }
        });
    }

    private void OnInventoryUpdated(object? sender, InventoryModel inventory)
    {
        _dispatcher.BeginInvoke(() =>
        {
            if (_disposed)
            {
                return;
            }

            // Incremented and stored in the same dispatcher callback, so a fresh read count always
            // comes with its inventory.
            _inventoryReads++;
            _inventory = inventory;
        });
    }
}

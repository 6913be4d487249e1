/*
 * Wraps a SolnerenClient so that connecting, disconnecting and shutting down run one at a time
 * through a single-permit semaphore, while a separate monitor lock guards the connection flag and
 * the cached status and inventory. Client events flow through private handlers: status and
 * inventory are cached and then re-raised, errors are logged and forwarded, and a lost connection
 * only clears the flag. EnsureConnectedAsync logs in with a 25-second limit, WaitForInventoryAsync
 * lets callers await the next inventory event, and ShutdownAsync tries a clean cleanup within a
 * grace period before aborting the client. Dispose unsubscribes from the client and disposes the
 * semaphore, so the async operations are not meant to be called after it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrideVia.Solneren
{
    /// <summary>
    /// Gerencia sessão Solneren com serialização de operações
    /// Evita "Operation already in progress"
    /// </summary>
    public class SolnerenSessionManager : ISolnerenSessionManager, IDisposable
    {
        /// <summary>
        /// The wrapped client; its four events are subscribed in the constructor and removed in
        /// Dispose, and its IsLoggedIn flag is checked alongside IsConnected.
        /// </summary>
        private readonly SolnerenClient _client;
        private readonly ILogger<SolnerenSessionManager> _logger;
        /// <summary>
        /// Guards _isConnected, _currentStatus, _currentInventory and the replacement of
        /// _inventoryTcs; it is held only for short reads and writes, never across an await.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Serialises EnsureConnectedAsync, DisconnectAsync and ShutdownAsync; a SemaphoreSlim is
        /// used because a monitor cannot be held across an await.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        
        private bool _isConnected;
        private StatusModel _currentStatus;
        private InventoryModel _currentInventory;
        /// <summary>
        /// Shared signal for WaitForInventoryAsync; it is swapped for a new one once completed,
        /// because a TaskCompletionSource can be completed only once.
        /// </summary>
        private TaskCompletionSource<bool> _inventoryTcs;

        public bool IsConnected
        {
            get { lock (_lockObject) { return _isConnected; } }
            // Only a real change logs and raises ConnectionStateChanged, so setting false twice
            // raises the event once; the event fires after the lock is left so handlers run
            // without the monitor held.
            private set
            {
                var changed = false;
                lock (_lockObject)
                {
                    if (_isConnected != value)
                    {
                        _isConnected = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    _logger.LogInformation("Connection state changed: {IsConnected}", value);
                    ConnectionStateChanged?.Invoke(this, value);
                }
            }
        }

        public StatusModel CurrentStatus
        {
            get { lock (_lockObject) { return _currentStatus; } }
        }

        public InventoryModel CurrentInventory
        {
            get { lock (_lockObject) { return _currentInventory; } }
        }

        public SolnerenClient Client => _client;

        // Events
        public event EventHandler<StatusModel> StatusUpdated;
        public event EventHandler<InventoryModel> InventoryUpdated;
        public event EventHandler<bool> ConnectionStateChanged;
        public event EventHandler<ErrorModel> ErrorOccurred;

        public SolnerenSessionManager(SolnerenClient client, ILogger<SolnerenSessionManager> logger)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Subscribe to client events
            _client.OnStatusUpdated += OnClientStatusUpdated;
            _client.OnInventoryUpdated += OnClientInventoryUpdated;
            _client.OnError += OnClientError;
            _client.OnConnectionLost += OnClientConnectionLost;
            
            _logger.LogInformation("SolnerenSessionManager initialized");
        }

        /// <summary>
        /// Ensures connection is established with serialization
        /// </summary>
        public async Task<bool> EnsureConnectedAsync()
        {
            // Wait for any ongoing connection attempt
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            // Cleared only on login timeout, when releasing the permit is handed to a continuation
            // on the still-running login task; the finally block must then not release it a second
            // time.
            var releaseLock = true;
            try
            {
                // Check if already connected
                if (_client.IsLoggedIn && IsConnected)
                {
                    _logger.LogInformation("Already connected");
                    return true;
                }

                _logger.LogInformation("Connecting to device...");
                try
                {
                    var loginTask = _client.LoginAsync();
                    // This timer is not cancelled when login finishes first; it simply elapses
                    // unobserved.
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(25));

                    var completedTask = await Task.WhenAny(loginTask, timeoutTask).ConfigureAwait(false);

                    // On timeout the login task is not awaited or cancelled, and the connection
                    // lock is held until it finishes.
                    if (completedTask == timeoutTask)
                    {
                        _logger.LogError("Login operation timed out after 25 seconds");
                        IsConnected = false;
                        releaseLock = false;
                        // ContinueWith runs whether the login succeeds, faults or is cancelled, so
                        // the permit is returned then; until then other connect and disconnect
                        // calls wait, and ShutdownAsync finds the lock busy and aborts.
                        _ = loginTask.ContinueWith(_ => _connectionLock.Release(), TaskScheduler.Default);
                        return false;
                    }

                    // Checked before awaiting so the fault is logged with its innermost exception,
                    // GetBaseException unwrapping the AggregateException, instead of reaching the
                    // outer catch.
                    if (loginTask.IsFaulted)
                    {
                        var ex = loginTask.Exception?.GetBaseException() ?? loginTask.Exception;
                        _logger.LogError(ex, "Login task faulted: {Message}", ex?.Message);
                        IsConnected = false;
                        return false;
                    }

                    if (loginTask.IsCanceled)
                    {
                        _logger.LogError("Login task was cancelled");
                        IsConnected = false;
                        return false;
                    }

                    // Await to propagate result/exception if any
                    await loginTask.ConfigureAwait(false);

                    // A finished login is not taken as success by itself; the client's own flag
                    // decides the result.
                    if (_client.IsLoggedIn)
                    {
                        IsConnected = true;
                        _logger.LogInformation("Successfully connected to device");
                        return true;
                    }
                    else
                    {
                        _logger.LogError("Login completed but IsLoggedIn is false");
                        IsConnected = false;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Connection failed: {Message}", ex.Message);
                    IsConnected = false;
                    return false;
                }
            }
            finally
            {
                if (releaseLock)
                {
                    _connectionLock.Release();
                }
            }
        }

        /// <summary>
        /// Waits for inventory update with timeout (event-based)
        /// </summary>
        public async Task<bool> WaitForInventoryAsync(TimeSpan timeout)
        {
            // Check if we already have inventory
            if (CurrentInventory != null)
            {
                // Any inventory cached since construction counts, because no method here resets
                // _currentInventory.
                _logger.LogInformation("Inventory already available");
                return true;
            }
            
            // Concurrent callers share one pending source, so every waiter is signalled by the
            // next inventory event.
            TaskCompletionSource<bool> tcs;
            lock (_lockObject)
            {
                tcs = _inventoryTcs;
                // A source completed by an earlier event would make the wait return at once, so it
                // is replaced; a pending one is joined.
                if (tcs == null || tcs.Task.IsCompleted)
                {
                    tcs = new TaskCompletionSource<bool>();
                    _inventoryTcs = tcs;
                }
            }
            
            _logger.LogInformation("Waiting for inventory (timeout: {Timeout}s)...", timeout.TotalSeconds);
            
            // Wait for either inventory updated event or timeout
            var timeoutTask = Task.Delay(timeout);
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask).ConfigureAwait(false);
            
            if (completedTask == tcs.Task)
            {
                _logger.LogInformation("Inventory received");
                // This is always true, since the source is only ever completed with
                // TrySetResult(true).
                return await tcs.Task.ConfigureAwait(false);
            }
            
            _logger.LogWarning("Timeout waiting for inventory");
            // The shared source stays pending after a timeout, so a later caller joins it rather
            // than creating another.
            return false;
        }

        /// <summary>
        /// Disconnects from device
        /// </summary>
        public async Task DisconnectAsync()
        {
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Either flag triggers cleanup, so a session the client still reports as logged in
                // is closed even after connection loss cleared IsConnected.
                if (IsConnected || _client.IsLoggedIn)
                {
                    _logger.LogInformation("Disconnecting from device...");
                    await _client.CleanupAsync().ConfigureAwait(false);
                    // Set only after cleanup completes; if CleanupAsync throws, the exception
                    // propagates with the flag unchanged, and finally still returns the permit.
                    IsConnected = false;
                    _logger.LogInformation("Disconnected from device");
                }
                else
                {
                    _logger.LogInformation("Not connected, nothing to disconnect");
                }
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Faster shutdown: try cleanup with grace period; if busy, abort the client.
        /// </summary>
        public async Task ShutdownAsync(TimeSpan graceTimeout)
        {
            _logger.LogInformation("Shutting down session (grace {Seconds}s)...", graceTimeout.TotalSeconds);

            // Try to acquire lock quickly; if it's busy, proceed to abort
            var acquired = await _connectionLock.WaitAsync(TimeSpan.Zero).ConfigureAwait(false);
            try
            {
                if (acquired && (IsConnected || _client.IsLoggedIn))
                {
                    // Example: with a 3-second grace period and a cleanup needing 5 seconds,
                    // WhenAny returns the delay after 3 seconds and Abort is called while the
                    // cleanup task keeps running.
                    var cleanupTask = _client.CleanupAsync();
                    var delayTask = Task.Delay(graceTimeout);
                    var completed = await Task.WhenAny(cleanupTask, delayTask).ConfigureAwait(false);
                    if (completed == cleanupTask)
                    {
                        await cleanupTask.ConfigureAwait(false);
                        _logger.LogInformation("Session closed cleanly");
                        return;
                    }
                    _logger.LogWarning("Clean logout did not finish in time; aborting");
                    _client.Abort();
                    return;
                }

                // Lock busy or no active session – abort
                _logger.LogInformation("Operation still pending on shutdown; aborting client");
                _client.Abort();
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the exception object.
                _logger.LogWarning("Error during shutdown, aborting client: " + ex.Message);
                _client.Abort();
            }
            finally
            {
                // Runs on every path, so ConnectionStateChanged is raised once here if the flag
                // was still true.
                IsConnected = false;
                // The permit is released only if this call took it; a busy lock belongs to another
                // operation.
                if (acquired)
                {
                    _connectionLock.Release();
                }
                _logger.LogInformation("Session shutdown completed");
            }
        }

        /// <summary>
        /// Runs on whatever thread the client raises the event from; the cache is written under the
        /// lock and subscribers are called outside it.
        /// </summary>
        private void OnClientStatusUpdated(object sender, StatusModel status)
        {
            lock (_lockObject)
            {
                _currentStatus = status;
            }
            _logger.LogDebug("Status updated: FCC={FccStatus}, Coins={CoinsStatus}, Notes={NotesStatus}", 
                status.FccStatus, status.CoinsState, status.NotesState);
            StatusUpdated?.Invoke(this, status);
        }

        /// <summary>
        /// The cache is written before waiters are signalled, so a woken WaitForInventoryAsync
        /// caller finds CurrentInventory already set.
        /// </summary>
        private void OnClientInventoryUpdated(object sender, InventoryModel inventory)
        {
            lock (_lockObject)
            {
                _currentInventory = inventory;
            }
            _logger.LogDebug("Inventory updated: Internal={Internal}, Dispensable={Dispensable}, Collected={Collected}", 
                inventory.TotalCentsInternal, inventory.TotalCentsDispensable, inventory.TotalCentsCollected);
            // Subscribers run synchronously before pending waiters are released.
            InventoryUpdated?.Invoke(this, inventory);
            
            // Signal inventory received
            _inventoryTcs?.TrySetResult(true);
        }

        private void OnClientError(object sender, ErrorModel error)
        {
            // The event is forwarded unchanged after logging; this class does not change the
            // connection state on errors.
            _logger.LogError("Device error: {ErrorCode} - {ErrorMessage}", error.ErrorCode, error.DefaultErrorMsg);
            ErrorOccurred?.Invoke(this, error);
        }

        private void OnClientConnectionLost(object sender, EventArgs e)
        {
            // Only the manager's flag changes; the client is left as is, and the next
            // EnsureConnectedAsync sees the mismatch and logs in again.
            IsConnected = false;
        }

        /// <summary>
        /// Dispose neither cleans up nor aborts the client; call ShutdownAsync or DisconnectAsync
        /// first to end the session.
        /// </summary>
        public void Dispose()
        {
            _logger.LogInformation("Disposing SolnerenSessionManager");
            
            // Unsubscribe from events
            _client.OnStatusUpdated -= OnClientStatusUpdated;
            _client.OnInventoryUpdated -= OnClientInventoryUpdated;
            _client.OnError -= OnClientError;
            _client.OnConnectionLost -= OnClientConnectionLost;
            
            // Any later WaitAsync on the disposed semaphore throws ObjectDisposedException.
            _connectionLock?.Dispose();
        }
    }
}

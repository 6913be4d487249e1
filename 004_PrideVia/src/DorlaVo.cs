/*
 * Runs single operations on a cash device for a calling program: collecting, dispensing,
 * unattended payments, a hand-over after a collect, and a backoffice window. The constructor
 * applies the process culture, saves connection settings parsed from the base URL, and builds a
 * service host whose singletons (session manager, dialogs, printers, journal) every operation then
 * resolves. Each public operation is synchronous: it blocks on async device work, records the
 * outcome in the transaction journal, often prints a ticket, and shuts the device session down
 * before returning. CollectAmount leaves per-collect state in fields that LastCollectDetail and
 * HandOverCollect read afterwards, so a hand-over refers to the most recent collect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows;
using PrideVia.Data;
using PrideVia.Solneren;
using PrideVia.Logging;
using PrideVia.Printing;
using PrideVia.Properties;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.Services;
using PrideVia.UI.Wpf.ViewModels;
using PrideVia.UI.Wpf.Views;
using ConfigApp = PrideVia.Properties.App;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PrideVia
{
    /// <summary>
    /// Holds one host and one service scope for its whole life; Dispose releases them. Most results
    /// are cents or device result codes, with -1 meaning a communication error or invalid input.
    /// </summary>
    public class DorlaVo : IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Provider of the scope created in the constructor; every service below is registered as a
        /// singleton, so repeated resolutions here return the same instances for the life of the
        /// host.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IHost _host;
        private readonly IServiceScope _serviceScope;

        /// <summary>
        /// Passed to every window this class opens; BaseUrl is kept alongside it but only used for
        /// settings and logging during construction.
        /// </summary>
        private readonly bool ShowBackground;
        private readonly bool KeepWindowsOnTop;
        private readonly string BaseUrl;

        /// <summary>
        /// State of the latest CollectAmount call. CollectAmount resets it at its start,
        /// HandOverCollect decides from the two flags whether there is anything to hand over, and
        /// RecordHandOver attaches the hand-over to _lastCollectLogId and then clears that id.
        /// </summary>
        private bool _lastCollectNotesInCassette;
        private bool _lastCollectCoftHasCoins;
        private string? _lastCollectLogId;
        /// <summary>
        /// Cents expected in the safe after the latest collect: cassette plus COFT contents counted
        /// beforehand, plus notes just collected into the cassette; written to the journal on a
        /// Done or Empty hand-over.
        /// </summary>
        private int _lastCollectSafeCents;
        private string _lastCollectDetail = string.Empty;

        /// <summary>
        /// Admits one unattended Change at a time; ExecuteUnattendedChangeAsync tries it with a
        /// zero timeout and returns -3 instead of waiting. Only that method takes it.
        /// </summary>
        private readonly SemaphoreSlim _cashOperationGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Destination codes passed as-is to the device's Collect call; CollectAmountWithOptions
        /// accepts only these two, and CollectAmount(int) uses the first.
        /// </summary>
        private const int CollectDestinationCassetteNotesExitCoins = 1;
        private const int CollectDestinationExitAll = 3;
        /// <summary>
        /// Unit number compared as a string with each cash unit's unitno to find COFT contents in
        /// ReadStoredCentsAsync.
        /// </summary>
        private const string CoftUnit = "4084";

        /// <summary>
        /// Same as the four-argument constructor with windows kept on top.
        /// </summary>
        public DorlaVo(string baseUrl, bool showBackground, string? languageCode = null)
            : this(baseUrl, showBackground, languageCode, keepWindowsOnTop: true)
        {
        }

        public DorlaVo(string baseUrl, bool showBackground, string? languageCode, bool keepWindowsOnTop)
        {
            // Assigned first because building the host reads this field when it registers
            // WpfWindowOptions; set any later, the window options would get the default false.
            KeepWindowsOnTop = keepWindowsOnTop;
            // Culture is applied before anything else runs, so the settings step, the host and
            // every later thread start with the chosen culture.
            ApplyLanguage(languageCode);

            // Initialize settings from baseUrl parameter
            InitializeAppSettings(baseUrl);

            // GetBasePath usually returns a folder ending in a separator, so logDir becomes, for
            // example, C:\app\logs; GetHostBuilder takes its parent folder as content root and
            // data location.
            string baseDir = GetBasePath();
            string logDir = Path.Combine(baseDir, "logs");

            // Build runs the service and logging callbacks of GetHostBuilder; the host is not
            // started here and serves only as the service container for the scope below.
            _host = GetHostBuilder(logDir).Build();
            // Services resolved through this scope live until Dispose disposes the scope and then
            // the host.
            _serviceScope = _host.Services.CreateScope();
            _serviceProvider = _serviceScope.ServiceProvider;
            _logger = _serviceProvider.GetRequiredService<ILogger<DorlaVo>>();

            // Only scheme, host, port and path are logged; GetComponents with these flags leaves
            // out the user info and the query, so credentials in the URL stay out of the log.
            _logger.LogInformation("DorlaVo initialized with base URL: {BaseURL}",
                new Uri(baseUrl).GetComponents(UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.UriEscaped));
            // These two fields are read only by operations after construction, so assigning them
            // after the host is built changes nothing during setup.
            ShowBackground = showBackground;
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// Applies the culture for the process (numbers, dates and currencies) from a short
        /// language hint; an empty value keeps the machine culture.
        /// </summary>
        private static void ApplyLanguage(string? languageCode)
        {
            // Leaves every culture setting untouched, so the process keeps the machine culture.
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return;
            }

            // Map the hint to a region-qualified culture name.
            var normalized = languageCode.Trim().ToLowerInvariant();
            // Examples: " EN-GB " becomes "en-gb" and maps to en-IE; "pt" maps to pt-PT; any other
            // hint, such as "fr", is used as the culture name directly, and GetCultureInfo throws
            // for a name it does not know.
            var cultureName = normalized switch
            {
                "pt" or "pt-pt" => "pt-PT",
                "en" or "en-us" or "en-gb" or "en-ie" => "en-IE",
                "es" or "es-es" => "es-ES",
                _ => normalized,
            };

            // A writable copy, since cached cultures are read-only.
            var culture = (CultureInfo)CultureInfo.GetCultureInfo(cultureName).Clone();

            // Money is shown with the euro symbol; the machine may format it differently.
            culture.NumberFormat.CurrencySymbol = "€";

            // The two Current settings cover only the calling thread; the DefaultThread settings
            // make threads started later, such as the Task.Run work in the cash operations, format
            // with the same culture.
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            // Resource lookups use the same culture.
            Language.Culture = culture;
        }

        /// <summary>
        /// Initializes app settings from baseUrl parameter
        /// </summary>
        private void InitializeAppSettings(string baseUrl)
        {
            // Any failure in parsing or saving is shown to the user and rethrown, so the
            // constructor fails before the host is built.
            try
            {
                // Rejects null and empty; a whitespace-only or relative value passes this check
                // and fails in the Uri constructor instead.
                if (string.IsNullOrEmpty(baseUrl))
                {
                    throw new ArgumentException("Base URL cannot be null or empty", nameof(baseUrl));
                }

                // Throws UriFormatException for a malformed or relative URL, which lands in the
                // catch below.
                var uri = new Uri(baseUrl);

                // Protocol, host, user name and password are written into the application settings
                // and persisted by Save at the end.
                ConfigApp.Default.protocol = uri.Scheme;
                ConfigApp.Default.host = uri.Host;

                if (!uri.IsDefaultPort)
                {
                    ConfigApp.Default.host += $":{uri.Port}";
                }

                // Example: user info "op:p%40ss" stores user name "op" and password "p@ss"; "op:"
                // stores an empty password, and text after a second colon is ignored.
                if (!string.IsNullOrEmpty(uri.UserInfo))
                {
                    var credentials = uri.UserInfo.Split([':'], StringSplitOptions.None);
                    if (credentials.Length >= 1)
                        ConfigApp.Default.username = Uri.UnescapeDataString(credentials[0]);
                    if (credentials.Length >= 2)
                        ConfigApp.Default.password = Uri.UnescapeDataString(credentials[1]);
                }
                else
                {
                    // Without user info in the URL, stored credentials are kept; only a blank user
                    // name or password is replaced by a fixed default.
                    if (string.IsNullOrEmpty(ConfigApp.Default.username))
                        ConfigApp.Default.username = "admin";
                    if (string.IsNullOrEmpty(ConfigApp.Default.password))
                        ConfigApp.Default.password = "admin";
                }

                // Persists the values so they survive to later runs, not only this process.
                ConfigApp.Default.Save();
            }
            catch (Exception ex)
            {
                // The message box blocks until the user dismisses it; the rethrow then propagates
                // to the caller.
                MessageBox.Show(LocalizedText.Format("SettingsInitializationError", ex.Message), LocalizedText.Get("ConfigurationError"), MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Tries four sources in order and returns the first non-empty one; every source except
        /// BaseDirectory gets a directory separator appended so callers can combine a subfolder
        /// name directly.
        /// </summary>
        private static string GetBasePath()
        {
            string? basePath = string.Empty;

            try
            {
                // BaseDirectory normally already ends with a separator, so it is returned
                // unchanged.
                basePath = AppDomain.CurrentDomain.BaseDirectory;
                if (!string.IsNullOrEmpty(basePath))
                {
                    return basePath;
                }
            }
            catch { }

            try
            {
                // Location can be empty, for example in a single-file application, so the next
                // sources are tried.
                string? location = Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(location))
                {
                    string? directory = Path.GetDirectoryName(location);
                    if (!string.IsNullOrEmpty(directory))
                        return directory + Path.DirectorySeparatorChar;
                }
            }
            catch { }

            try
            {
                // Falls back to the working directory, which depends on how the process was
                // launched.
                basePath = Directory.GetCurrentDirectory();
                if (!string.IsNullOrEmpty(basePath))
                    return basePath + Path.DirectorySeparatorChar;
            }
            catch { }

            try
            {
                basePath = Environment.CurrentDirectory;
                if (!string.IsNullOrEmpty(basePath))
                    return basePath + Path.DirectorySeparatorChar;
            }
            catch { }

            // Reached only when every source failed or was empty; then logs land in a relative
            // logs folder resolved against the working directory.
            return basePath ?? string.Empty;
        }

        /// <summary>
        /// Configures, but does not build, a host whose content root and database folder are
        /// derived from the logs folder, with every application service registered as a singleton
        /// and file logging into logDirectory.
        /// </summary>
        public IHostBuilder GetHostBuilder(string logDirectory)
        {
            // The content root and data folder are the parent of the logs folder, so logs and
            // database sit side by side, for example C:\app\logs and
            // C:\app\data\SolnerenTransactions.db.
            string? basePath = Path.GetDirectoryName(logDirectory) ?? Directory.GetCurrentDirectory() ?? string.Empty;
            // When the logs folder has no parent, the working directory is used as the base
            // instead.
            return new HostBuilder()
                .UseContentRoot(basePath)
                .ConfigureAppConfiguration((hostingContext, config) =>
                {
                    // Removing every configuration source leaves the host with no configuration
                    // files or environment variables to read.
                    config.Sources.Clear();
                })
                .ConfigureServices((hostContext, services) =>
                {
                    // All registrations are singletons, so the session manager, dialogs and
                    // journal are shared by every operation for the life of this host.
                    services.AddSingleton<IAppState, AppState>();
                    services.AddSingleton<SolnerenClient>();
                    services.AddSingleton<ISolnerenSessionManager, SolnerenSessionManager>();
                    // Captures KeepWindowsOnTop as an instance at registration, which is why the
                    // constructor assigns that field before Build.
                    services.AddSingleton(new WpfWindowOptions(KeepWindowsOnTop));
                    services.AddSingleton<IWpfUiHost, WpfUiHost>();
                    services.AddSingleton<IWpfDialogService, WpfDialogService>();
                    services.AddSingleton<IWpfOperationDialogService, WpfOperationDialogService>();
                    services.AddSingleton<TicketPrinter>();
                    services.AddSingleton<TransactionReportPrinter>();
                    services.AddSingleton<InventoryPrinter>();
                    services.AddSingleton<IEmployeeContext, EmployeeContext>();
                    // The factory builds the repository with a database path under the data folder
                    // beside the logs folder, computed once from basePath.
                    services.AddSingleton(sp => new TransactionLogRepository(
                        sp.GetRequiredService<ILogger<TransactionLogRepository>>(),
                        Path.Combine(basePath, "data", "SolnerenTransactions.db")));
                    services.AddSingleton<TransactionJournal>();
                })
                .ConfigureLogging(builder =>
                {
                    // Trace is the lowest level, so every message reaches the file logger.
                    builder.SetMinimumLevel(LogLevel.Trace);
                    builder.AddFileLogger(logDirectory);
                });
        }

        /// <summary>
        /// Shuts the device session down first, then disposes the scope and the host; each step has
        /// its own try so a failure in one still lets the others run.
        /// </summary>
        public void Dispose()
        {
            try
            {
                var sessionManager = _serviceProvider?.GetService<ISolnerenSessionManager>();
                if (sessionManager != null)
                {
                    // Blocks for the shutdown, which is given a 2-second timeout.
                    sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
                    (sessionManager as IDisposable)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here; the scope and host are still disposed
                // below.
                _logger?.LogError($"Error cleaning up SessionManager: {ex.Message}");
            }

            try
            {
                // Disposing the scope before the host releases services created through it first.
                _serviceScope?.Dispose();
            }
            catch { }

            try
            {
                // Disposing the host disposes the singletons it created, including those resolved
                // through the scope.
                _host?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Records the employee that owns the transactions made by this session.
        /// </summary>
        public void SetEmployee(string employeeId, string employeeName)
        {
            // The employee context is a singleton, so the employee stays set for later operations
            // of this instance.
            _serviceProvider.GetRequiredService<IEmployeeContext>().Set(employeeId, employeeName);
            _logger.LogInformation("Session employee set to {EmployeeName} (id {EmployeeId})",
                employeeName, employeeId);
        }

        /// <summary>
        /// Records an operation that was run outside this session, so it stays traceable
        /// in the transaction journal. <paramref name="denominationsJson"/> may be empty.
        /// </summary>
        public void RecordTransaction(string operation, string resultCode, string resultText, bool success,
            int depositedCents, int dispensedCents, int collectedCents, string denominationsJson)
        {
            // Writes the externally run operation straight to the journal with the amounts as
            // given; nothing is sent to the device.
            _serviceProvider.GetRequiredService<TransactionJournal>().Record(operation, resultCode, resultText,
                success, depositedCents, dispensedCents, collectedCents, denominationsJson);
            _logger.LogInformation("External transaction recorded: {Operation} (success={Success})", operation, success);
        }

        /// <summary>
        /// Connects with a progress dialog, opens the collect window in automatic mode with the
        /// current inventory, and after it closes shuts the session down; errors end in an error
        /// dialog rather than an exception.
        /// </summary>
        public void Collect()
        {
            try
            {
                _logger.LogInformation("Starting Collect operation...");
                var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
                var operationDialogService = _serviceProvider.GetRequiredService<IWpfOperationDialogService>();

                _logger.LogInformation("Showing connection progress dialog...");
                // Blocks until the progress dialog finishes; its result is the value
                // PerformConnectionAsync returns.
                var connectionSuccess = operationDialogService.ShowConnectionProgressAsync(
                    progress => PerformConnectionAsync(sessionManager, progress))
                    .GetAwaiter()
                    .GetResult();

                // On a failed connection the method returns after the error dialog without calling
                // ShutdownAsync.
                if (!connectionSuccess)
                {
                    _logger.LogError("Failed to connect to device");
                    ShowError(LocalizedText.Get("DeviceConnectionErrorMessage"), LocalizedText.Get("DeviceConnectionErrorTitle"));
                    _logger.LogInformation("User acknowledged connection error, exiting application");
                    return;
                }

                _logger.LogInformation("Launching collect window...");
                // The inventory is read once here and handed to the window as it stands when the
                // window opens.
                operationDialogService.ShowCollectAsync(
                    autoCollect: true,
                    inventory: sessionManager.CurrentInventory,
                    showBackground: ShowBackground).GetAwaiter().GetResult();

                _logger.LogInformation("Collect form closed, shutting down session...");
                // Runs only after the collect window has closed.
                sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2))
                    .GetAwaiter()
                    .GetResult();
                _logger.LogInformation("Collect operation completed");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the dialogs or shutdown, is logged and shown,
                // not propagated.
                _logger.LogError(ex, "Error in Collect operation");
                ShowError(LocalizedText.Format("ErrorWithDetails", ex.Message), LocalizedText.Get("Error"));
            }
        }

        // Unattended money operations (Payment/CashIn/CashOut): each runs a single Change
        // on the device with a signed amount (positive takes money in, negative pays out).
        //
        // Result codes:
        //   >= 0 : device result code
        //    -1  : communication error or invalid amount
        //    -3  : another cash operation is already running
        private int _cashOperationActive;

        /// <summary>
        /// A negative amount fails with -1 without contacting the device; zero returns result 0
        /// from RunUnattendedChange.
        /// </summary>
        public CashOperationResult Payment(int amountCents)
        {
            return amountCents >= 0
                ? RunUnattendedChange(amountCents, "Payment")
                : CashOperationResult.Failure(-1);
        }

        /// <summary>
        /// Same path as Payment; only the operation name written to the journal and ticket differs.
        /// </summary>
        public CashOperationResult CashIn(int amountCents)
        {
            return amountCents >= 0
                ? RunUnattendedChange(amountCents, "CashIn")
                : CashOperationResult.Failure(-1);
        }

        /// <summary>
        /// Negates the amount before the Change call, so 1500 requested becomes -1500 and the
        /// device pays out instead of taking in.
        /// </summary>
        public CashOperationResult CashOut(int amountCents)
        {
            return amountCents >= 0
                ? RunUnattendedChange(-amountCents, "CashOut")
                : CashOperationResult.Failure(-1);
        }

        /// <summary>
        /// Cancels the unattended Payment/CashIn/CashOut in progress. Returns the
        /// device result code; -2 if nothing was in progress, -1 on communication error.
        /// </summary>
        public int CancelCashOperation()
        {
            // The flag is 1 only while ExecuteUnattendedChangeAsync has its Change request
            // outstanding, so outside that window the call returns -2 without touching the device.
            if (Volatile.Read(ref _cashOperationActive) == 0)
            {
                return -2;
            }

            try
            {
                var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
                // Task.Run runs the async cancel on the thread pool before blocking on it, away
                // from any synchronization context of the caller; a missing or non-numeric result
                // becomes -1 through ParseResultCode.
                var result = Task.Run(async () =>
                    ParseResultCode((await sessionManager.Client.ChangeCancel().ConfigureAwait(false))
                        ?.ChangeCancelResponse?.result)).GetAwaiter().GetResult();
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to cancel unattended cash operation");
                return -1;
            }
        }

        /// <summary>
        /// Runs a Change operation unattended and returns the device result code with the
        /// cents deposited and dispensed.
        /// </summary>
        private CashOperationResult RunUnattendedChange(int signedAmountCents, string operation)
        {
            // Zero needs no device work: the result is 0 with nothing deposited or dispensed, and
            // no journal entry is written.
            if (signedAmountCents == 0)
            {
                return new CashOperationResult { Result = 0 };
            }

            try
            {
                // Task.Run keeps the blocking wait off any synchronization context of the caller;
                // exceptions escaping the async method become -1.
                return Task.Run(() => ExecuteUnattendedChangeAsync(signedAmountCents, operation)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unhandled error executing unattended {Operation}", operation);
                return CashOperationResult.Failure(-1);
            }
        }

        private async Task<CashOperationResult> ExecuteUnattendedChangeAsync(int signedAmountCents, string operation)
        {
            // Only one cash operation at a time; a second one fails at once.
            if (!await _cashOperationGate.WaitAsync(0).ConfigureAwait(false))
            {
                _logger.LogWarning("Cannot execute unattended {Operation}: another cash operation is active", operation);
                return CashOperationResult.Failure(-3);
            }

            var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
            var ticket = new TicketData(operation);
            // Cash from the response is sorted into these two sections by its type, and the ticket
            // carrying them goes to the journal.
            var deposited = ticket.AddSection(LocalizedText.Get("TicketDeposited"), "deposited");
            var dispensed = ticket.AddSection(LocalizedText.Get("TicketDispensed"), "dispensed");
            string? resultCode = null;
            // Highest TotalCents reported by status updates during the Change; read through
            // Volatile because the status handler may run on another thread.
            int maximumDeposited = 0;

            // May run on another thread while the Change is awaited; UpdateMaximum keeps the
            // highest value correct even when updates overlap.
            void OnStatus(object? _, StatusModel status)
            {
                UpdateMaximum(ref maximumDeposited, status.TotalCents);
            }

            // Every exit from this try, including the connection-failure return, runs the finally,
            // which unsubscribes, clears the active flag, disconnects and releases the gate.
            try
            {
                _logger.LogInformation("Starting unattended {Operation} for {AmountCents} cents",
                    operation, signedAmountCents);

                // A failed connection is journaled as unsuccessful with no result code and
                // reported as -1.
                if (!await sessionManager.EnsureConnectedAsync().ConfigureAwait(false))
                {
                    ticket.ResultText = "Connection failed";
                    RecordUnattendedOperation(operation, null, false, ticket);
                    return CashOperationResult.Failure(-1);
                }

                // The handler is attached and the active flag raised only after connecting, so
                // CancelCashOperation can act only while the Change is actually being sent.
                sessionManager.StatusUpdated += OnStatus;
                Interlocked.Exchange(ref _cashOperationActive, 1);

                // The sign carries the direction: positive takes money in, negative pays out.
                var response = await sessionManager.Client.Change(signedAmountCents).ConfigureAwait(false);

                var dispResp = response?.ChangeResponse;
                // A null response or missing result leaves resultCode null, which ParseResultCode
                // turns into -1.
                resultCode = dispResp?.result;
                var result = new CashOperationResult
                {
                    Result = ParseResultCode(resultCode),
                };

                if (dispResp?.Cash != null)
                {
                    foreach (var cash in dispResp.Cash)
                    {
                        var value = SumCash(cash);
                        // Cash of type "1" counts as deposited and type "2" as dispensed; any
                        // other type is left out of both totals and sections.
                        if (cash.type == "1")
                        {
                            result.Deposited += value;
                            deposited.Add(cash);
                        }
                        else if (cash.type == "2")
                        {
                            result.Dispensed += value;
                            dispensed.Add(cash);
                        }
                    }
                }

                // For inbound amounts, report at least the highest total seen in the status updates.
                if (signedAmountCents > 0)
                {
                    // Example: status updates peaked at 2000 cents while the response cash sums to
                    // 1500, so Deposited is reported as 2000; CashOut (negative amounts) skips
                    // this.
                    result.Deposited = Math.Max(result.Deposited, Volatile.Read(ref maximumDeposited));
                }

                // A missing result code gets a fixed text; otherwise the translated device status
                // is used.
                ticket.ResultText = resultCode == null
                    ? "Invalid device response"
                    : SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
                // The journal marks success only when the parsed device result is 0.
                RecordUnattendedOperation(operation, resultCode, result.Result == 0, ticket);
                _logger.LogInformation("Unattended {Operation} completed: result={Result}, deposited={Deposited}, dispensed={Dispensed}",
                    operation, result.Result, result.Deposited, result.Dispensed);
                return result;
            }
            catch (Exception ex)
            {
                // The exception message becomes the ticket result; resultCode holds whatever was
                // read before the failure, possibly null.
                ticket.ResultText = ex.Message;
                RecordUnattendedOperation(operation, resultCode, false, ticket);
                _logger.LogError(ex, "Unattended {Operation} failed", operation);
                return CashOperationResult.Failure(-1);
            }
            finally
            {
                // Detaching the handler and clearing the flag here stop status updates and cancel
                // requests from acting after the operation has ended.
                sessionManager.StatusUpdated -= OnStatus;
                Interlocked.Exchange(ref _cashOperationActive, 0);
                try
                {
                    // Each unattended operation disconnects afterwards; a shutdown error is only
                    // logged, so the result already chosen is still returned.
                    await sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disconnecting after unattended {Operation}", operation);
                }
                // Released last, after disconnecting, so the next operation cannot start while
                // this session is still shutting down.
                _cashOperationGate.Release();
            }
        }

        /// <summary>
        /// Journals the ticket of an unattended operation under its operation name.
        /// </summary>
        private void RecordUnattendedOperation(string operation, string? resultCode, bool success, TicketData ticket)
        {
            _serviceProvider.GetRequiredService<TransactionJournal>()
                .Record(operation, resultCode, success, ticket);
        }

        private static int ParseResultCode(string? resultCode)
        {
            // Examples: "0" gives 0, "12" gives 12, null or "ERR" gives -1, the same code used for
            // communication errors.
            return int.TryParse(resultCode, out var result) ? result : -1;
        }

        /// <summary>
        /// Lock-free maximum: rereads target and retries the compare-exchange until candidate is
        /// stored or is no longer larger. Example: target 500, candidate 700; if another thread
        /// stores 800 first, the exchange fails, the reread sees 800 and the loop returns.
        /// </summary>
        private static void UpdateMaximum(ref int target, int candidate)
        {
            while (true)
            {
                var current = Volatile.Read(ref target);
                if (candidate <= current)
                {
                    return;
                }
                if (Interlocked.CompareExchange(ref target, candidate, current) == current)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sums only denominations with currency "EUR"; unparseable face values or piece counts are
        /// skipped, and a null cash or list gives 0.
        /// </summary>
        private static int SumCash(JalbeNo.CashType? cash)
        {
            if (cash?.Denomination == null)
            {
                return 0;
            }

            int total = 0;
            foreach (var denom in cash.Denomination)
            {
                if (denom.cc == "EUR" &&
                    int.TryParse(denom.fv, out var value) &&
                    int.TryParse(denom.Piece, out var pieces))
                {
                    // Face values are cents, so fv "200" with Piece "3" adds 600.
                    total += value * pieces;
                }
            }
            return total;
        }

        /// <summary>
        /// Returns the cents not dispensed (0 when everything was paid out), or -1 on error; the
        /// remainder is left for manual handling.
        /// </summary>
        public int Dispense(int amountCents)
        {
            _logger.LogInformation("Starting Dispense operation for {Amount} cents...", amountCents);

            // Zero or negative amounts return 0 before connecting, and no journal entry is
            // written.
            if (amountCents <= 0)
            {
                _logger.LogInformation("Dispense amount <= 0, nothing to do");
                return 0;
            }

            try
            {
                // Exceptions escaping the async path are turned into -1.
                return Task.Run(() => DispenseAsync(amountCents)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Dispense operation");
                return -1;
            }
        }

        private async Task<int> DispenseAsync(int amountCents)
        {
            var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
            // Stays null until the CashOut is about to be sent, so the catch journals a failed
            // dispense only when the device was asked to pay out.
            TicketSection? dispensedSection = null;

            try
            {
                // A failed connection returns -1 without a journal entry; the finally still shuts
                // the session down.
                if (!await sessionManager.EnsureConnectedAsync().ConfigureAwait(false))
                {
                    _logger.LogError("Dispense: failed to connect to device");
                    return -1;
                }

                // On timeout the operation continues with whatever inventory the session manager
                // holds, which may be none.
                if (!await sessionManager.WaitForInventoryAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false))
                {
                    _logger.LogWarning("Dispense: inventory not received within timeout, proceeding");
                }

                var inventory = sessionManager.CurrentInventory;
                // Without any dispensable denomination nothing can be planned, so the operation
                // fails with -1.
                if (inventory?.DispensableDenominations == null || inventory.DispensableDenominations.Count == 0)
                {
                    _logger.LogError("Dispense: no dispensable inventory available");
                    return -1;
                }

                int target = amountCents;
                // Example: 5000 requested with 3200 dispensable is capped to 3200; a dispensable
                // total of 0 skips the cap.
                if (inventory.TotalCentsDispensable > 0 && target > inventory.TotalCentsDispensable)
                {
                    _logger.LogWarning("Dispense: requested {Req} > dispensable {Disp}; capping to dispensable",
                        amountCents, inventory.TotalCentsDispensable);
                    target = inventory.TotalCentsDispensable;
                }

                // Greedy plan over the dispensable stock; planned receives the cents the plan
                // covers, which may be below target.
                var denoms = BuildDispenseDenominations(target, inventory.DispensableDenominations, out int planned);

                _logger.LogInformation("Dispense: requested={Req}, target={Target}, planned={Planned}, denoms=[{Denoms}]",
                    amountCents, target, planned, string.Join(",", denoms.Select(x => $"{x.fv}x{x.Piece}")));

                // Nothing composable, for example 30 cents when the smallest value is 50, returns
                // the whole requested amount as the remainder with no journal entry.
                if (denoms.Length == 0)
                {
                    _logger.LogWarning("Dispense: nothing composable for {Amount} cents; nothing dispensed", amountCents);
                    return amountCents;
                }

                dispensedSection = new TicketSection(LocalizedText.Get("TicketDispensed"), "dispensed");
                // One combined CashOut with the whole plan is tried first.
                var response = await sessionManager.Client.CashOut(denoms).ConfigureAwait(false);
                var resultCode = response?.CashoutResponse?.result;
                // Unlike SumCash, SumDispensed counts every currency in the response.
                int actualDispensed = SumDispensed(response?.CashoutResponse?.Cash);
                dispensedSection.Add(response?.CashoutResponse?.Cash);

                _logger.LogInformation("Dispense: CashOut result={Result}, planned={Planned}, actualDispensed={Actual}, requested={Requested}",
                    resultCode, planned, actualDispensed, amountCents);

                // The fallback runs only when the combined call failed and paid nothing; a
                // non-zero result after a partial payout keeps that result and its amount.
                if (resultCode != "0" && actualDispensed <= 0)
                {
                    _logger.LogWarning("Dispense: combined CashOut failed (result={Result}); falling back to per-denomination", resultCode);

                    actualDispensed = await DispensePerDenominationAsync(sessionManager, denoms, dispensedSection).ConfigureAwait(false);
                    if (actualDispensed <= 0)
                    {
                        _logger.LogError("Dispense: nothing dispensed (result={Result})", resultCode);
                        RecordDispense(dispensedSection, resultCode, success: false);
                        return -1;
                    }
                    // Once the fallback paid something, the dispense is treated as successful for
                    // ticket and journal.
                    resultCode = "0";
                }

                // The cashier sees and hands over what was REALLY dispensed; on a partial
                // dispense the missing remainder goes on manual payment.
                if (resultCode == "0" && dispensedSection.TotalCents == 0)
                {
                    // No per-value amounts on the response: print what was requested.
                    foreach (var denom in denoms)
                    {
                        // Fills the ticket from the plan when the device reported success without
                        // per-value amounts.
                        if (int.TryParse(denom.fv, out var value) && int.TryParse(denom.Piece, out var pieces))
                        {
                            dispensedSection.Add(value, pieces);
                        }
                    }
                }

                // Prefers the amount the device reported; falls back to the plan when it reported
                // none. Example: 1780 requested, plan 1000+500+200+50 = 1750, nothing reported, so
                // 1750 counts as dispensed.
                int wasDispensed = actualDispensed > 0 ? actualDispensed : planned;
                // With the numbers above the remainder is 30 cents; a negative difference, more
                // paid than requested, is clamped to 0.
                int residual = amountCents - wasDispensed;
                if (residual < 0)
                {
                    residual = 0;
                }
                if (residual > 0)
                {
                    _logger.LogWarning("Dispense: partial dispense, residual {Residual} cents left for manual handling", residual);
                }

                // Success in the journal means nothing is left over; a ticket is printed only when
                // the section holds cash.
                var record = RecordDispense(dispensedSection, resultCode, success: residual == 0);
                if (dispensedSection.TotalCents > 0)
                {
                    _serviceProvider.GetRequiredService<TicketPrinter>().PrintTicket(record);
                }
                return residual;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Dispense: error during operation");
                if (dispensedSection != null)
                {
                    // Journals the failure with the cash recorded so far and no result code.
                    RecordDispense(dispensedSection, null, success: false);
                }
                return -1;
            }
            finally
            {
                try
                {
                    // The session is shut down on every exit; a shutdown error is only logged.
                    await sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Dispense: error while disconnecting");
                }
            }
        }

        /// <summary>
        /// Pays each planned denomination with its own CashOut and returns the cents paid in total;
        /// a failure on one value is logged and the next is still tried.
        /// </summary>
        private async Task<int> DispensePerDenominationAsync(ISolnerenSessionManager sessionManager,
            JalbeNo.DenominationType[] denoms, TicketSection? ticketSection = null)
        {
            int total = 0;
            foreach (var denom in denoms)
            {
                // Entries with unparseable, zero or negative value or pieces are skipped.
                if (!int.TryParse(denom.fv, out int value) || !int.TryParse(denom.Piece, out int pieces) ||
                    value <= 0 || pieces <= 0)
                {
                    continue;
                }

                try
                {
                    var response = await sessionManager.Client.CashOut(value, pieces).ConfigureAwait(false);
                    var resultCode = response?.CashoutResponse?.result;
                    var got = SumDispensed(response?.CashoutResponse?.Cash);
                    // On success without reported amounts, the requested value times pieces is
                    // counted and written to the ticket instead.
                    if (resultCode == "0")
                    {
                        total += got > 0 ? got : value * pieces;
                        if (got <= 0)
                        {
                            ticketSection?.Add(value, pieces);
                        }
                        _logger.LogInformation("Dispense(per-denom): {Fv}x{Pc} OK", value, pieces);
                    }
                    else
                    {
                        // On a failed result only the reported amount counts, which may be 0.
                        total += got;
                        _logger.LogWarning("Dispense(per-denom): {Fv}x{Pc} result={R}, got={Got}", value, pieces, resultCode, got);
                    }
                    if (got > 0)
                    {
                        // Reported cash goes to the ticket whenever something was paid, whatever
                        // the result code.
                        ticketSection?.Add(response?.CashoutResponse?.Cash);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Dispense(per-denom): {Fv} failed", value);
                }
            }
            return total;
        }

        /// <summary>
        /// Builds the dispense ticket from one section, journals it as "Dispense" and returns it
        /// for printing; a null result code leaves the result text unset.
        /// </summary>
        private TicketData RecordDispense(TicketSection ticketSection, string? resultCode, bool success)
        {
            var ticket = new TicketData(LocalizedText.Get("TicketDispense"));
            ticket.Sections.Add(ticketSection);
            if (resultCode != null)
            {
                ticket.ResultText = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            }
            _serviceProvider.GetRequiredService<TransactionJournal>()
                .Record("Dispense", resultCode, success, ticket);
            return ticket;
        }

        /// <summary>
        /// Sums face value times pieces over every denomination, in cents, without a currency
        /// check.
        /// </summary>
        private static int SumDispensed(JalbeNo.CashType? cash)
        {
            if (cash?.Denomination == null)
            {
                return 0;
            }
            int total = 0;
            foreach (var denom in cash.Denomination)
            {
                if (int.TryParse(denom.fv, out var value) && int.TryParse(denom.Piece, out var pieces))
                {
                    total += value * pieces;
                }
            }
            return total;
        }

        /// <summary>
        /// Collects the specified amount in EUR cents into the cassette (notes) and exit tray (coins).
        /// </summary>
        public int CollectAmount(int amountCents)
        {
            // Uses the cassette-notes/exit-coins destination without counting what is already
            // stored, and discards the stored and held outputs.
            return CollectAmount(amountCents, CollectDestinationCassetteNotesExitCoins, false, out _, out _);
        }

        /// <summary>
        /// Collects the amount with explicit destination and an option to also count what the
        /// cassette and the COFT already hold towards it. When counted, only the remainder is
        /// composed and collected, so the same amount is never collected twice.
        /// </summary>
        public int CollectAmountWithOptions(int amountCents, int destination, bool countStored, out int storedCents, out int heldCents)
        {
            // Any other destination returns -1 before the per-collect state is reset or the device
            // is contacted.
            if (destination != CollectDestinationCassetteNotesExitCoins &&
                destination != CollectDestinationExitAll)
            {
                _logger.LogError("CollectAmount: unknown destination {Destination}", destination);
                storedCents = 0;
                heldCents = 0;
                return -1;
            }

            return CollectAmount(amountCents, destination, countStored, out storedCents, out heldCents);
        }

        /// <summary>
        /// Collects the specified amount in EUR cents to the given destination.
        /// countStored counts what the cassette and, on a RCW-50, the COFT already hold
        /// towards the amount: only the remainder is composed and collected, and nothing
        /// when the stored value already covers it.
        /// Returns the amount NOT collected (in cents), left for manual handling, or -1 on error.
        /// </summary>
        private int CollectAmount(int amountCents, int destination, bool countStored, out int storedCents, out int heldCents)
        {
            _logger.LogInformation("Starting CollectAmount operation for {Amount} cents (destination {Destination}, counting the cassette and COFT: {CountStored})...",
                amountCents, destination, countStored);

            // Resetting first means a later hand-over or detail request never sees values from an
            // earlier collect, even when this call fails or returns early.
            _lastCollectDetail = string.Empty;
            _lastCollectNotesInCassette = false;
            _lastCollectCoftHasCoins = false;
            _lastCollectLogId = null;
            _lastCollectSafeCents = 0;
            storedCents = 0;
            heldCents = 0;

            // Zero or negative amounts return 0 with the state just reset, so a following
            // HandOverCollect records "Empty" only when a log id is present, which it is not here.
            if (amountCents <= 0)
            {
                _logger.LogInformation("CollectAmount amount <= 0, nothing to do");
                return 0;
            }

            try
            {
                // Task.Run keeps the blocking wait off any synchronization context of the caller;
                // storedCents is what counted towards the amount, heldCents what the cassette and
                // COFT held.
                var (result, stored, held) = Task.Run(() => CollectAmountAsync(amountCents, destination, countStored))
                    .GetAwaiter().GetResult();
                storedCents = stored;
                heldCents = held;
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CollectAmount operation");
                return -1;
            }
        }

        private async Task<(int Remaining, int StoredCents, int HeldCents)> CollectAmountAsync(
            int amountCents, int destination, bool countStored)
        {
            var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
            TicketSection? collected = null;

            try
            {
                // Unlike Dispense, a connection failure here is still journaled as a failed
                // collect with an empty section.
                if (!await sessionManager.EnsureConnectedAsync().ConfigureAwait(false))
                {
                    _logger.LogError("CollectAmount: failed to connect to device");
                    RecordCollect(NewCollectedSection(), null, success: false);
                    return (-1, 0, 0);
                }

                if (!await sessionManager.WaitForInventoryAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false))
                {
                    _logger.LogWarning("CollectAmount: inventory not received within timeout, proceeding");
                }

                var appState = _serviceProvider.GetRequiredService<IAppState>();
                // Starts from the device model: only that model has COFT contents worth reading;
                // the stored read below can overwrite this flag with the actual contents.
                _lastCollectCoftHasCoins = appState.RCWModel == "RCW-50";

                int inCassette = 0, inCoftTotal = 0, storedActual = 0;
                TicketSection? storedSection = null;

                if (countStored)
                {
                    var stored = await ReadStoredCentsAsync(sessionManager, coft: _lastCollectCoftHasCoins)
                        .ConfigureAwait(false);
                    if (stored is { } contents)
                    {
                        inCassette = contents.Inner;
                        // Despite its name, inCoftTotal is cassette plus COFT together.
                        inCoftTotal = contents.Inner + contents.Coft;
                        // Example: 5000 requested, cassette 2000 and COFT 1200, so 3200 counts as
                        // stored and 1800 remains to collect; with 4000 and 2000 held, 5000 counts
                        // and the 1000 excess is logged below.
                        storedActual = Math.Min(inCoftTotal, amountCents);
                        _lastCollectNotesInCassette = inCassette > 0;
                        _lastCollectCoftHasCoins = contents.Coft > 0;
                        storedSection = new TicketSection(LocalizedText.Get("TicketAlreadyInSafe", "Já no cofre"), "stored");
                        foreach (var denom in contents.Denoms)
                        {
                            storedSection.Add(denom.value, denom.pieces);
                        }

                        _logger.LogInformation(
                            "CollectAmount: cassette holds {Notes} cents, COFT {Coft} cents; {Stored} of the {Amount} requested already stored",
                            contents.Inner, contents.Coft, storedActual, amountCents);
                        if (inCoftTotal > amountCents)
                        {
                            _logger.LogWarning("CollectAmount: the cassette and the COFT hold {Excess} cents more than the amount; the hand-over empties them too",
                                inCoftTotal - amountCents);
                        }
                    }
                    else
                    {
                        // Unknown contents count as zero, so the whole amount is collected.
                        _logger.LogWarning("CollectAmount: cassette and COFT contents unknown; collecting the whole amount");
                    }
                }

                // When the stored contents already cover the amount, nothing is composed or sent
                // to the device.
                int remaining = amountCents - storedActual;
                if (remaining <= 0)
                {
                    _logger.LogInformation("CollectAmount: the cassette and the COFT already hold the amount; nothing to collect");
                    // The success is journaled with an empty collected section and the stored
                    // section, and the held total becomes the expected safe content.
                    _lastCollectSafeCents = inCoftTotal;
                    RecordCollect(NewCollectedSection(), null, success: true, storedSection, storedActual, inCoftTotal);
                    return (0, storedActual, inCoftTotal);
                }

                var inventory = sessionManager.CurrentInventory;
                // Checked only after the stored count, so a fully covered amount succeeds even
                // without dispensable inventory.
                if (inventory?.DispensableDenominations == null || inventory.DispensableDenominations.Count == 0)
                {
                    _logger.LogError("CollectAmount: no dispensable inventory available");
                    RecordCollect(NewCollectedSection(), null, success: false);
                    return (-1, 0, 0);
                }

                int target = remaining;
                // Same capping as in Dispense, applied to the remainder after the stored amount.
                if (inventory.TotalCentsDispensable > 0 && target > inventory.TotalCentsDispensable)
                {
                    _logger.LogWarning("CollectAmount: requested {Req} > dispensable {Disp}; capping to dispensable",
                        remaining, inventory.TotalCentsDispensable);
                    target = inventory.TotalCentsDispensable;
                }

                // Same greedy plan as Dispense, for the remainder only.
                var denoms = BuildDispenseDenominations(target, inventory.DispensableDenominations, out int planned);

                _logger.LogInformation("CollectAmount: requested={Req}, stored={Stored}, target={Target}, planned={Planned}, denoms=[{Denoms}]",
                    amountCents, storedActual, target, planned, string.Join(",", denoms.Select(x => $"{x.fv}x{x.Piece}")));

                // The uncollectable remainder is returned with the stored and held figures and
                // journaled as unsuccessful.
                if (denoms.Length == 0)
                {
                    _logger.LogWarning("CollectAmount: nothing composable for {Amount} cents; nothing collected", remaining);
                    _lastCollectSafeCents = inCoftTotal;
                    RecordCollect(NewCollectedSection(), null, success: false, storedSection, storedActual, inCoftTotal);
                    return (remaining, storedActual, inCoftTotal);
                }

                collected = NewCollectedSection();
                // Sends the planned denominations to the chosen destination; the two zero
                // arguments are passed unchanged.
                var response = await sessionManager.Client.Collect(destination, 0, 0, denoms).ConfigureAwait(false);
                var resultCode = response?.CollectResponse?.result;
                int actualCollected = 0;
                // Every cash element of the response adds to the collected total and the ticket
                // section.
                if (response?.CollectResponse?.Cash != null)
                {
                    foreach (var cash in response.CollectResponse.Cash)
                    {
                        actualCollected += SumDispensed(cash);
                        collected.Add(cash);
                    }
                }

                _logger.LogInformation("CollectAmount: Collect result={Result}, planned={Planned}, actualCollected={Actual}, requested={Requested}",
                    resultCode, planned, actualCollected, amountCents);

                // A non-zero result that collected nothing fails with -1; one that collected
                // something continues but is journaled as unsuccessful.
                if (resultCode != "0")
                {
                    if (actualCollected <= 0)
                    {
                        _logger.LogError("CollectAmount: collect failed (result={Result})", resultCode);
                        RecordCollect(collected, resultCode, success: false);
                        return (-1, 0, 0);
                    }
                    _logger.LogWarning("CollectAmount: collect ended with result={Result} after collecting {Actual} cents", resultCode, actualCollected);
                }

                // The cashier sees and hands over what was REALLY collected; on a partial
                // collect the missing remainder goes on manual payment.
                if (resultCode == "0" && collected.TotalCents == 0)
                {
                    // No per-value amounts on the response: print what was requested.
                    foreach (var denom in denoms)
                    {
                        // Fills the ticket from the plan when the device reported success without
                        // per-value amounts.
                        if (int.TryParse(denom.fv, out var value) && int.TryParse(denom.Piece, out var pieces))
                        {
                            collected.Add(value, pieces);
                        }
                    }
                }

                // Prefers the reported amount, else the plan. Example: 5000 requested, 3200
                // stored, 1800 planned and none reported gives a remainder of 0.
                int wasDispensed = actualCollected > 0 ? actualCollected : planned;
                int residual = amountCents - storedActual - wasDispensed;
                if (residual < 0)
                {
                    residual = 0;
                }
                if (residual > 0)
                {
                    _logger.LogWarning("CollectAmount: partial collect, residual {Residual} cents left for manual handling", residual);
                }

                // Lines from highest value down as value:pieces in invariant digits joined by
                // semicolons, for example "1000:1;500:1;200:1"; empty when nothing was collected.
                _lastCollectDetail = string.Join(";", collected.Lines
                    .OrderByDescending(l => l.ValueCents)
                    .Select(l => $"{l.ValueCents.ToString(System.Globalization.CultureInfo.InvariantCulture)}:{l.Pieces.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));

                // Lines of 500 cents and more count as notes for the cassette, but only with the
                // notes-to-cassette destination; the other destination keeps everything out of the
                // safe total.
                int collectedNotesCents = destination == CollectDestinationCassetteNotesExitCoins
                    ? collected.Lines.Where(l => l.ValueCents >= 500).Sum(l => l.ValueCents * l.Pieces)
                    : 0;

                if (collectedNotesCents > 0)
                {
                    _lastCollectNotesInCassette = true;
                }

                // Example: 3200 held beforehand plus a 1000 and a 500 collected into the cassette
                // gives 4700 expected in the safe.
                _lastCollectSafeCents = inCoftTotal + collectedNotesCents;
                // Success needs both a zero device result and no remainder; the returned ticket,
                // printed when it holds cash, lists the collected section only.
                var record = RecordCollect(collected, resultCode, success: resultCode == "0" && residual == 0, storedSection, storedActual, inCoftTotal);
                if (collected.TotalCents > 0)
                {
                    _serviceProvider.GetRequiredService<TicketPrinter>().PrintTicket(record);
                }
                // storedActual and inCoftTotal are 0 when stored contents were not counted or
                // could not be read.
                return (residual, storedActual, inCoftTotal);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CollectAmount: error during operation");
                // Journals what was collected so far, or an empty section when the error came
                // before the Collect call.
                RecordCollect(collected ?? NewCollectedSection(), null, success: false);
                return (-1, 0, 0);
            }
            finally
            {
                try
                {
                    // The session is shut down on every exit; a shutdown error is only logged.
                    await sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "CollectAmount: error while disconnecting");
                }
            }
        }

        // Unit numbers whose notes count as already stored in the cassette.
        private static readonly string[] NoteCollectionUnits = { "4056", "4057", "4058", "4059", "4060" };
        /// <summary>
        /// Upper bound for polling the inventory until it reports any cash units.
        /// </summary>
        private static readonly TimeSpan StoredReadTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Counts what the cassette and the COFT hold, with their denominations. Null when
        /// the inventory read fails or returns no units within the timeout.
        /// </summary>
        private async Task<(int Inner, int Coft, List<(int value, int pieces)> Denoms)?> ReadStoredCentsAsync(
            ISolnerenSessionManager sessionManager, bool coft)
        {
            // Deadline on the wall clock; the loop below polls every 500 ms until units appear or
            // the deadline passes.
            var deadline = DateTime.UtcNow + StoredReadTimeout;

            while (true)
            {
                try
                {
                    // An exception here, including a response without an inventory body, ends the
                    // read with null at once without retrying.
                    var inventory = await sessionManager.Client.GetInventory().ConfigureAwait(false);
                    // Flattens all cash unit groups into one array, dropping null groups and null
                    // units.
                    var units = (inventory.InventoryResponse.CashUnits ?? Array.Empty<JalbeNo.CashUnitsType>())
                        .SelectMany(cashUnits => cashUnits?.CashUnit ?? Array.Empty<JalbeNo.CashUnitType>())
                        .Where(unit => unit != null)
                        .ToArray();

                    // An inventory with no units is treated as not ready yet and read again after
                    // the delay.
                    if (units.Length > 0)
                    {
                        // Cassette units contribute only values of 500 cents and more; COFT
                        // contents are read only when the coft flag is set and include every
                        // value.
                        var detail = Denominations(
                            units.Where(unit => NoteCollectionUnits.Contains(unit.unitno)),
                            value => value >= 500);
                        var coftDenoms = coft
                            ? Denominations(units.Where(unit => unit.unitno == CoftUnit), _ => true)
                            : new List<(int, int)>();
                        int notesCents = detail.Sum(d => d.value * d.pieces);
                        int coftCents = coftDenoms.Sum(d => d.Item1 * d.Item2);
                        var all = new List<(int value, int pieces)>(detail.Count + coftDenoms.Count);
                        all.AddRange(detail);
                        all.AddRange(coftDenoms);
                        // Example: cassette 20x100 (2000 cents) and COFT 10x50 (500 cents) give
                        // Inner 2000, Coft 500 and both lines in the denomination list.
                        return (notesCents, coftCents, all);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "CollectAmount: cassette and COFT inventory read failed");
                    return null;
                }

                if (DateTime.UtcNow >= deadline)
                {
                    return null;
                }
                // Between polls the read waits 500 ms without holding any lock.
                await Task.Delay(500).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Lists value and pieces of EUR denominations across the given units that pass the value
        /// filter and have at least one piece.
        /// </summary>
        private static List<(int value, int pieces)> Denominations(IEnumerable<JalbeNo.CashUnitType> units, Func<int, bool> valueFilter)
        {
            return units.SelectMany(unit => unit.Denomination ?? Array.Empty<JalbeNo.DenominationType>())
                .Where(denomination => denomination != null && denomination.cc == "EUR")
                .Select(denomination =>
                {
                    // A failed parse leaves 0, so an unreadable piece count is dropped by the
                    // filter below and an unreadable value contributes no cents.
                    int.TryParse(denomination.fv, out var value);
                    int.TryParse(denomination.Piece, out var pieces);
                    return (value, pieces);
                })
                .Where(denomination => valueFilter(denomination.value) && denomination.pieces > 0)
                .ToList();
        }

        /// <summary>
        /// The report section for what a collect put in the safe: cassette notes and exit tray coins.
        /// </summary>
        private static TicketSection NewCollectedSection()
        {
            // A fresh section per call, so each ticket and journal entry has its own lines.
            return new TicketSection(LocalizedText.Get("TicketCollected"), "collected");
        }

        /// <summary>
        /// Returns the detail string of the most recent CollectAmount; empty when it collected
        /// nothing or has not run.
        /// </summary>
        public string LastCollectDetail()
        {
            return _lastCollectDetail;
        }

        /// <summary>
        /// Opens the hand-over dialog for the last collect and journals its outcome; returns 0 when
        /// done or nothing to hand over, 1 when abandoned, -1 on failure.
        /// </summary>
        public int HandOverCollect()
        {
            _logger.LogInformation("Starting HandOverCollect (notes in cassette: {Notes}, coins in COFT: {Coft})...",
                _lastCollectNotesInCassette, _lastCollectCoftHasCoins);

            // With neither flag set, "Empty" is journaled and no device connection is made.
            if (!_lastCollectNotesInCassette && !_lastCollectCoftHasCoins)
            {
                _logger.LogInformation("HandOverCollect: nothing to hand over");
                RecordHandOver("Empty");
                return 0;
            }

            var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();

            try
            {
                var operationDialogService = _serviceProvider.GetRequiredService<IWpfOperationDialogService>();

                // Connects with the progress dialog; a failed connection is journaled as "Failed"
                // before the error is shown.
                if (!operationDialogService.ShowConnectionProgressAsync(
                        progress => PerformConnectionAsync(sessionManager, progress))
                    .GetAwaiter().GetResult())
                {
                    _logger.LogError("HandOverCollect: failed to connect to device");
                    RecordHandOver("Failed");
                    ShowError(LocalizedText.Get("DeviceConnectionErrorMessage"), LocalizedText.Get("DeviceConnectionErrorTitle"));
                    return -1;
                }

                // The dialog is told whether notes went to the cassette; the COFT flag only
                // decides whether a hand-over is needed at all.
                var result = operationDialogService.ShowCollectHandOverAsync(
                        _lastCollectNotesInCassette, ShowBackground)
                    .GetAwaiter().GetResult();

                _logger.LogInformation("HandOverCollect: {Result}", result);
                // Journal text per dialog outcome; any outcome other than Done or Abandoned counts
                // as "Failed".
                RecordHandOver(result switch
                {
                    CollectHandOverResult.Done => "Done",
                    CollectHandOverResult.Abandoned => "Abandoned",
                    _ => "Failed",
                });
                return result switch
                {
                    CollectHandOverResult.Done => 0,
                    CollectHandOverResult.Abandoned => 1,
                    _ => -1,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in HandOverCollect operation");
                RecordHandOver("Failed");
                ShowError(LocalizedText.Format("ErrorWithDetails", ex.Message), LocalizedText.Get("Error"));
                return -1;
            }
            finally
            {
                // Shuts the session down after every path, including the empty-handed early return
                // above, which never connected; this shutdown is outside any try.
                sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Builds the collect ticket, journals it under "Collect" and keeps the journal id for the
        /// following hand-over; collectedCents is the collected section total plus the stored
        /// cents.
        /// </summary>
        private TicketData RecordCollect(TicketSection ticketSection, string? resultCode, bool success,
            TicketSection? storedSection = null, int storedCents = 0, int heldCents = 0)
        {
            var ticket = new TicketData(LocalizedText.Get("TicketCollect"));
            ticket.Sections.Add(ticketSection);
            if (resultCode != null)
            {
                ticket.ResultText = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            }
            // Without a stored section the journaled ticket and the returned ticket are the same
            // object.
            var full = ticket;
            if (storedSection != null)
            {
                // The journal record also lists what was already stored; the returned
                // ticket holds the collected section only.
                full = new TicketData(ticket.Title) { ResultText = ticket.ResultText };
                full.Sections.Add(ticketSection);
                full.Sections.Add(storedSection);
            }
            // Overwrites any earlier id, so only the latest collect can receive a hand-over entry.
            _lastCollectLogId = _serviceProvider.GetRequiredService<TransactionJournal>()
                .Record("Collect", resultCode, success, full,
                    collectedCents: ticketSection.TotalCents + storedCents, storedCents: storedCents,
                    heldCents: heldCents);
            return ticket;
        }

        /// <summary>
        /// Attaches a hand-over outcome to the last collect record, at most once, since the id is
        /// cleared afterwards; without an id nothing is written.
        /// </summary>
        private void RecordHandOver(string handOver)
        {
            if (_lastCollectLogId == null)
            {
                return;
            }
            // The expected safe content is recorded only for Done and Empty; Abandoned and Failed
            // leave it null.
            int? safeCents = handOver == "Done" || handOver == "Empty" ? _lastCollectSafeCents : null;
            _serviceProvider.GetRequiredService<TransactionJournal>()
                .RecordHandOver(_lastCollectLogId, handOver, safeCents);
            _lastCollectLogId = null;
        }

        /// <summary>
        /// Greedy plan: goes from the highest value down and takes as many pieces of each as fit in
        /// the remainder and stock. Values or counts of zero are skipped; any remainder that no
        /// piece fits is left out of dispensedCents.
        /// </summary>
        private static JalbeNo.DenominationType[] BuildDispenseDenominations(int amountCents,
            List<DenominationModel> dispensable, out int dispensedCents)
        {
            var list = new List<JalbeNo.DenominationType>();
            int remaining = amountCents;
            dispensedCents = 0;

            foreach (var d in dispensable.Where(x => x.Count > 0 && x.Value > 0).OrderByDescending(x => x.Value))
            {
                if (remaining < d.Value)
                {
                    continue;
                }
                // Example for 1780 with stock 1000x1, 500x2, 200x5, 50x10: takes 1000x1, then
                // min(2, 780/500)=1 of 500, 1 of 200, 1 of 50, planning 1750 and leaving 30.
                int take = Math.Min(d.Count, remaining / d.Value);
                if (take <= 0)
                {
                    continue;
                }
                // Values of 500 cents and more get device id "1", smaller ones "2", the same
                // threshold the collect code uses for notes.
                list.Add(new JalbeNo.DenominationType
                {
                    fv = d.Value.ToString(),
                    Piece = take.ToString(),
                    cc = "EUR",
                    Status = "0",
                    devid = d.Value >= 500 ? "1" : "2"
                });
                remaining -= take * d.Value;
                dispensedCents += take * d.Value;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Opens the backoffice with every permission allowed.
        /// </summary>
        public void ShowBackoffice()
        {
            ShowBackoffice(BackofficePermissions.AllowAll);
        }

        /// <summary>
        /// Opens the backoffice (the main window) with the given access rights.
        /// </summary>
        public void ShowBackoffice(BackofficePermissions permissions)
        {
            try
            {
                _logger.LogInformation("Starting Backoffice operation...");
                var sessionManager = _serviceProvider.GetRequiredService<ISolnerenSessionManager>();
                var operationDialogService = _serviceProvider.GetRequiredService<IWpfOperationDialogService>();

                _logger.LogInformation("Launching main window...");
                // Blocks until the main window closes; the session is shut down only afterwards.
                operationDialogService.ShowMainAsync(ShowBackground, permissions).GetAwaiter().GetResult();

                _logger.LogInformation("Main form closed, shutting down session...");
                sessionManager.ShutdownAsync(TimeSpan.FromSeconds(2))
                    .GetAwaiter()
                    .GetResult();
                _logger.LogInformation("Backoffice operation completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ShowBackoffice operation");
                ShowError(LocalizedText.Format("ErrorWithDetails", ex.Message), LocalizedText.Get("Error"));
            }
        }

        /// <summary>
        /// Shows the error through the dialog service and blocks until it closes; if that fails,
        /// the system message box is used instead.
        /// </summary>
        private void ShowError(string message, string title)
        {
            try
            {
                _serviceProvider.GetRequiredService<IWpfDialogService>()
                    .ShowMessageAsync(message, title, MessageDialogKind.Error)
                    .GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not show the message dialog; using the system message box");
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Performs device connection with progress reporting and inventory verification
        /// </summary>
        private async Task<bool> PerformConnectionAsync(ISolnerenSessionManager sessionManager, IProgress<string> progress)
        {
            try
            {
                progress.Report(LocalizedText.Get("ConnectingToDevice"));
                _logger.LogInformation("Ensuring connection to device...");

                // Races the connection against a 30-second delay; when the delay wins, false is
                // returned while the connection attempt itself is not cancelled here.
                var connectionTask = sessionManager.EnsureConnectedAsync();
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));

                var completedTask = await Task.WhenAny(connectionTask, timeoutTask);
                if (completedTask == timeoutTask)
                {
                    _logger.LogError("Connection timed out after 30 seconds");
                    progress.Report(LocalizedText.Get("ConnectionTimeout"));
                    await Task.Delay(1500);
                    return false;
                }

                // Checked before awaiting so the base exception's message reaches the progress
                // dialog instead of an aggregate wrapper.
                if (connectionTask.IsFaulted)
                {
                    var ex = connectionTask.Exception?.GetBaseException() ?? connectionTask.Exception;
                    _logger.LogError(ex, "Connection task faulted");
                    progress.Report(LocalizedText.Format("ErrorWithDetails", ex?.Message ?? LocalizedText.Get("ConnectionFailure")));
                    await Task.Delay(1500);
                    return false;
                }

                // The task has completed here, so this await only reads its result.
                var success = await connectionTask;
                if (!success)
                {
                    _logger.LogError("Failed to connect to device");
                    progress.Report(LocalizedText.Get("DeviceConnectionFailed"));
                    await Task.Delay(1500);
                    return false;
                }

                progress.Report(LocalizedText.Get("WaitingInventory"));
                _logger.LogInformation("Waiting for inventory data...");

                // A missing inventory does not fail the connection; callers continue with whatever
                // inventory the session holds.
                var inventoryReceived = await sessionManager.WaitForInventoryAsync(TimeSpan.FromSeconds(5));

                if (!inventoryReceived)
                {
                    _logger.LogWarning("Inventory not received within timeout, proceeding anyway");
                }
                else
                {
                    _logger.LogInformation("Inventory data received successfully");
                }

                progress.Report(LocalizedText.Get("ConnectionEstablished"));
                // Short pause so the success message appears before the dialog closes; each
                // failure path pauses 1.5 seconds for the same reason.
                await Task.Delay(500);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation gets its own message; every failure path returns false rather than
                // throwing.
                _logger.LogWarning("Connection cancelled");
                progress.Report(LocalizedText.Get("ConnectionCancelled"));
                await Task.Delay(1500);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Connection failed");
                progress.Report(LocalizedText.Format("ErrorWithDetails", ex.Message));
                await Task.Delay(1500);
                return false;
            }
        }
    }
}

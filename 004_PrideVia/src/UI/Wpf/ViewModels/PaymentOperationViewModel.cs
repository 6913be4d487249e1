/*
 * Runs one deposit or dispense through the Solneren client and tracks it for the operation window.
 * StartAsync sends a single Change request with a signed cent amount. While it waits,
 * OnPaymentStatusUpdated feeds live totals and status onto the UI thread, and the final response
 * then replaces the totals with sums of the returned EUR denominations. Every outcome is written
 * to the journal through FinalizeTicketAsync, and CloseRequested(true) fires on success.
 * CancelAsync sends ChangeCancel and closes with false once the result is "0", and Dispose
 * detaches the status handler if the window closes while the operation is still running.
 */
using Microsoft.Extensions.Logging;
using PrideVia.Data;
using PrideVia.Solneren;
using PrideVia.Printing;
using PrideVia.Properties;
using System.Windows.Threading;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// Runs deposit and dispense operations.
/// </summary>
public sealed class PaymentOperationViewModel : ViewModelBase, IDisposable
{
    private readonly SolnerenClient _client;
    private readonly ILogger _logger;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    private readonly PaymentOperationKind _kind;
    /// <summary>
    /// Dispatcher of the constructing thread; OnPaymentStatusUpdated posts every notification to
    /// it, so property changes are raised on that thread.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    /// <summary>
    /// Limits StartAsync to a single run per instance; it is never reset.
    /// </summary>
    private bool _started;
    private bool _disposed;

    private string _status;
    /// <summary>
    /// Written twice per operation: first live from notifications (TotalCents / 100) during the
    /// Change call, then rebuilt from the final response.
    /// </summary>
    private decimal _depositedAmount;
    private decimal _dispensedAmount;
    private bool _canAccept;
    private bool _canCancel;
    private bool _isBusy;

    /// <summary>
    /// Initializes an operation instance.
    /// </summary>
    public PaymentOperationViewModel(
        SolnerenClient client,
        ILogger logger,
        TicketPrinter ticketPrinter,
        TransactionJournal journal,
        PaymentOperationKind kind,
        decimal requestedAmount)
    {
        _client = client;
        _logger = logger;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
        _kind = kind;
        RequestedAmount = requestedAmount;
        _status = LocalizedText.Get("WpfOperationInProgress");
    }

    /// <summary>
    /// Raised when the operation window should close.
    /// </summary>
    public event EventHandler<bool> CloseRequested;

    /// <summary>
    /// Gets the operation title.
    /// </summary>
    public string Title => LocalizedText.Get(_kind == PaymentOperationKind.Deposit ? "WpfDeposit" : "WpfDispense");

    /// <summary>
    /// Gets the requested amount label.
    /// </summary>
    public string RequestedText => LocalizedText.Get("WpfRequested");

    /// <summary>
    /// Gets the deposited amount label.
    /// </summary>
    public string DepositedText => LocalizedText.Get("WpfDeposited");

    /// <summary>
    /// Gets the dispensed amount label.
    /// </summary>
    public string DispensedText => LocalizedText.Get("WpfDispensed");

    /// <summary>
    /// Gets the accept text.
    /// </summary>
    public string AcceptText => LocalizedText.Get("WpfAccept");

    /// <summary>
    /// Gets the cancel text.
    /// </summary>
    public string CancelText => LocalizedText.Get("WpfCancel");

    /// <summary>
    /// Gets whether deposit values are shown.
    /// </summary>
    public bool ShowDeposited => _kind == PaymentOperationKind.Deposit;

    /// <summary>
    /// Gets the requested amount.
    /// </summary>
    public decimal RequestedAmount { get; }

    /// <summary>
    /// Gets the formatted requested amount.
    /// </summary>
    public string RequestedAmountText => LocalizedText.FormatCurrency(RequestedAmount);

    /// <summary>
    /// Gets the formatted deposited amount.
    /// </summary>
    public string DepositedAmountText => LocalizedText.FormatCurrency(_depositedAmount);

    /// <summary>
    /// Gets the formatted dispensed amount.
    /// </summary>
    public string DispensedAmountText => LocalizedText.FormatCurrency(_dispensedAmount);

    /// <summary>
    /// Gets the current device status.
    /// </summary>
    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Gets whether accepting is available.
    /// </summary>
    public bool CanAccept
    {
        get => _canAccept;
        private set => SetProperty(ref _canAccept, value);
    }

    /// <summary>
    /// Gets whether cancelling is available.
    /// </summary>
    public bool CanCancel
    {
        get => _canCancel;
        private set => SetProperty(ref _canCancel, value);
    }

    /// <summary>
    /// Gets whether a device operation is running.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// Starts the operation.
    /// </summary>
    public async Task StartAsync()
    {
        if (_started)
        {
            return;
        }

        _started = true;
        IsBusy = true;
        Status = Language.StartingOperation;
        // Subscribed only for the duration of the Change call; the finally block below and Dispose
        // both remove it.
        _client.OnStatusUpdated += OnPaymentStatusUpdated;

        var ticket = new TicketData(LocalizedText.Get(
            _kind == PaymentOperationKind.Deposit ? "TicketDeposit" : "TicketDispense"));
        // Dispense tickets get no deposited section, so the null-conditional Add below skips type
        // "1" cash for them.
        TicketSection depositedSection = _kind == PaymentOperationKind.Deposit
            ? ticket.AddSection(LocalizedText.Get("TicketDeposited"), "deposited")
            : null;
        var dispensedSection = ticket.AddSection(LocalizedText.Get("TicketDispensed"), "dispensed");

        string resultCode = null;
        // Starts as failed so that an exception anywhere in the try block leaves the operation
        // failed and its ticket unprinted.
        var failed = true;
        try
        {
            // The cast truncates toward zero, so 12.345 becomes 1234 cents. Dispense negates it,
            // so 20.00 is sent as -2000; the sign is the only thing this call uses to tell the two
            // kinds apart.
            var cents = (int)(RequestedAmount * 100);
            if (_kind == PaymentOperationKind.Dispense)
            {
                cents = -cents;
            }

            _logger.LogInformation("Starting {Kind} operation for {AmountCents} cents", _kind, cents);

            var response = await _client.Change(cents);
            resultCode = response.ChangeResponse.result;
            Status = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            // Only result "0" counts as success; Status shows the translated code in either case.
            failed = resultCode != "0";

            // Reset so that the response totals replace the live total from notifications instead
            // of adding to it.
            _depositedAmount = 0;
            _dispensedAmount = 0;
            if (response.ChangeResponse.Cash != null)
            {
                foreach (var cash in response.ChangeResponse.Cash)
                {
                    if (cash.Denomination == null)
                    {
                        continue;
                    }

                    if (cash.type == "1")   // Deposited
                    {
                        depositedSection?.Add(cash);
                    }
                    else if (cash.type == "2")  // Dispensed
                    {
                        dispensedSection.Add(cash);
                    }

                    // Only EUR denominations are summed, although the whole cash entry still goes
                    // onto the ticket. Each amount is face value times pieces over 100: fv "200"
                    // with Piece "5" gives 1000 / 100 = 10.00.
                    foreach (var d in cash.Denomination.Where(_ => _.cc == "EUR"))
                    {
                        var ov = (decimal)(int.Parse(d.fv) * int.Parse(d.Piece)) / 100;
                        if (cash.type == "1")
                        {
                            _depositedAmount += ov;
                        }
                        else if (cash.type == "2")
                        {
                            _dispensedAmount += ov;
                        }
                    }
                }
            }
            // Raised by hand because the amount fields are not set through SetProperty.
            OnPropertyChanged(nameof(DepositedAmountText));
            OnPropertyChanged(nameof(DispensedAmountText));
        }
        catch (Exception ex)
        {
            failed = true;
            Status = Language.Error;
            _logger.LogError(ex, "{Kind} operation failed", _kind);
        }
        finally
        {
            // Removed before the ticket is written, so no further notifications are delivered from
            // this point.
            _client.OnStatusUpdated -= OnPaymentStatusUpdated;
        }

        ticket.ResultText = Status;
        var operation = _kind == PaymentOperationKind.Deposit ? "Deposit" : "Dispense";
        // The result is journaled whatever the outcome but printed only on success; resultCode
        // stays null when the exception came before a result was read.
        await FinalizeTicketAsync(operation, resultCode, !failed, ticket, !failed);

        // Re-enabled so that a failed operation can be dismissed or cancelled; on success the
        // window is asked to close right after.
        CanAccept = true;
        CanCancel = true;
        try
        {
            // IsBusy is cleared in finally, so a CloseRequested handler that throws still leaves
            // the view unblocked.
            if (!failed)
            {
                CloseRequested?.Invoke(this, true);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Cancels the operation.
    /// </summary>
    public async Task CancelAsync()
    {
        // Blocks cancel only while StartAsync is running and no status notification has enabled it
        // yet; when idle, cancel proceeds even if CanCancel is false.
        if (IsBusy && !CanCancel)
        {
            return;
        }

        IsBusy = true;
        CanAccept = false;
        CanCancel = false;
        Status = Language.CancellingOperation;

        try
        {
            // A non-zero result keeps the window open with the translated status and re-enables
            // both buttons.
            var response = await _client.ChangeCancel();
            if (response.ChangeCancelResponse.result != "0")
            {
                Status = SolnerenStatusCodes.GetTranslatedResultStatus(response.ChangeCancelResponse.result);
                CanAccept = true;
                CanCancel = true;
                return;
            }

            // false tells the window that the operation did not complete.
            CloseRequested?.Invoke(this, false);
        }
        catch (Exception ex)
        {
            Status = Language.Error;
            CanAccept = true;
            CanCancel = true;
            _logger.LogError(ex, "Failed to cancel {Kind} operation", _kind);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Idempotent. The flag is also read by queued dispatcher callbacks, which do nothing once
        // it is set.
        if (_disposed)
        {
            return;
        }
        _disposed = true;

        _client.OnStatusUpdated -= OnPaymentStatusUpdated;
    }

    /// <summary>
    /// Persists and prints the operation ticket.
    /// </summary>
    async Task FinalizeTicketAsync(string operation, string resultCode, bool success, TicketData ticket, bool print)
    {
        try
        {
            // Journal and printer calls run on the thread pool so the UI thread stays responsive;
            // their exceptions are logged, not rethrown, so the caller continues to the close
            // step.
            await Task.Run(() =>
            {
                _journal.Record(operation, resultCode, success, ticket);
                if (print)
                {
                    _ticketPrinter.PrintTicket(ticket);
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to finalize {Operation} transaction", operation);
        }
    }

    /// <summary>
    /// Handles FCC status notifications.
    /// </summary>
    void OnPaymentStatusUpdated(object sender, StatusModel status)
    {
        // Raised by the client; BeginInvoke queues the update to the captured dispatcher without
        // waiting for it.
        _dispatcher.BeginInvoke(() =>
        {
            if (_disposed)
            {
                return;
            }

            // TotalCents is converted the same way as the request, so 1550 becomes 15.50. Accept
            // is disabled and cancel enabled while the device reports progress, and this is what
            // lets CancelAsync through during StartAsync.
            _depositedAmount = (decimal)status.TotalCents / 100;
            OnPropertyChanged(nameof(DepositedAmountText));
            Status = status.FccStatus;
            CanAccept = false;
            CanCancel = true;
        });
    }
}

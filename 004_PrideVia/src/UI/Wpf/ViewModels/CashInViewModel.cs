/*
 * Drives one cash-in session for a WPF dialog. StartAsync opens the deposit on the client, live
 * status events update the running amount and status text, and FinishAsync or CancelAsync ends the
 * session, records a ticket in the journal and asks the view to close. CanFinish, CanCancel and
 * IsBusy tell the view which actions are allowed. Status events are posted to the dispatcher
 * captured at construction, so the instance must be created on the UI thread, and Dispose detaches
 * it from the client.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using JalbeNo;
using PrideVia.Solneren;
using PrideVia.Data;
using PrideVia.Printing;
using Microsoft.Extensions.Logging;

namespace PrideVia.UI.Wpf.ViewModels;

public sealed class CashInViewModel : ViewModelBase, IDisposable
{
    private readonly SolnerenClient _client;
    private readonly ILogger _logger;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    /// <summary>
    /// Captured from the constructing thread so that OnCashInStatusUpdated can post client updates
    /// back to it before touching bound properties.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private bool _started;
    private bool _disposed;
    private string _status = Properties.LocalizedText.Get("WpfOperationInProgress");
    private decimal _depositedAmount;
    private bool _canFinish;
    private bool _canCancel;
    private bool _isBusy;

    public CashInViewModel(SolnerenClient client, ILogger logger, TicketPrinter ticketPrinter, TransactionJournal journal)
    {
        _client = client;
        _logger = logger;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
    }

    public event EventHandler<bool>? CloseRequested;

    public string Title => Properties.LocalizedText.Get("WpfLoad");

    public string DepositedText => Properties.LocalizedText.Get("WpfDeposited");

    public string FinishText => Properties.LocalizedText.Get("WpfFinish");

    public string CancelText => Properties.LocalizedText.Get("WpfCancel");

    public CashType? DepositedCash { get; private set; }

/// <summary>
/// Has no setter; FinishAsync and OnCashInStatusUpdated assign _depositedAmount and raise the
/// change notifications for this property and DepositedAmountText themselves.
/// </summary>
public decimal DepositedAmount => _depositedAmount;

    public string DepositedAmountText => Properties.LocalizedText.FormatCurrency(_depositedAmount);

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool CanFinish
    {
        get => _canFinish;
        private set => SetProperty(ref _canFinish, value);
    }

    public bool CanCancel
    {
        get => _canCancel;
        private set => SetProperty(ref _canCancel, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public async Task StartAsync()
    {
        // A second call returns at once, so the event is subscribed only once and the start
        // request is sent only once.
        if (_started)
        {
            return;
        }

        _started = true;
        IsBusy = true;
        Status = Properties.Language.StartingOperation;
        // Subscribed before the start request is sent, so updates raised while the request is
        // pending already reach the handler; Dispose removes it.
        _client.OnStatusUpdated += OnCashInStatusUpdated;
        try
        {
            var response = await _client.StartCashIn();
            // Any result other than "0" counts as failure: the status shows the translated result
            // with its raw code, Cancel is enabled and Finish stays disabled.
            var hasError = response.StartCashinResponse.result != "0";
            if (hasError)
            {
                Status = $"{SolnerenStatusCodes.GetTranslatedResultStatus(response.StartCashinResponse.result)} ({response.StartCashinResponse.result})";
            }

            CanCancel = true;
            CanFinish = !hasError;
        }
        catch (Exception ex)
        {
            // An exception leaves CanFinish false, so Cancel is the only way out.
            Status = Properties.Language.Error;
            CanCancel = true;
            _logger.LogError(ex, "Start cash-in operation failed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task FinishAsync()
    {
        IsBusy = true;
        CanCancel = false;
        CanFinish = false;
        Status = Properties.Language.FinishingOperation;
        var ticket = new TicketData(Properties.LocalizedText.Get("TicketCashIn"));
        var depositedSection = ticket.AddSection(
            Properties.LocalizedText.Get("TicketDeposited"), "deposited");
        string? resultCode = null;
        var success = false;
        var shouldClose = false;
        try
        {
            var response = await _client.EndCashIn();
            resultCode = response.EndCashinResponse.result;
            Status = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            success = resultCode == "0";
            depositedSection.Add(response.EndCashinResponse.Cash);
            if (response.EndCashinResponse.Cash?.Denomination != null)
            {
                DepositedCash = response.EndCashinResponse.Cash;
                // Only EUR entries are summed, each as face value times piece count divided by
                // 100; for example fv "500" with Piece "3" adds 1500 / 100 = 15.00. This replaces
                // the amount from the last status update, and a non-numeric field makes int.Parse
                // throw into the catch below.
                _depositedAmount = response.EndCashinResponse.Cash.Denomination
                    .Where(item => item.cc == "EUR")
                    .Sum(item => (decimal)(int.Parse(item.fv) * int.Parse(item.Piece)) / 100);
                OnPropertyChanged(nameof(DepositedAmount));
                OnPropertyChanged(nameof(DepositedAmountText));
            }

            // Set whenever no exception occurred, even if the result code was not "0", and the
            // window is then asked to close with a true result.
            shouldClose = true;
        }
        catch (Exception ex)
        {
            // Both buttons are re-enabled and shouldClose stays false, so the user can retry or
            // cancel; the ticket is still journaled as failed but not printed.
            success = false;
            Status = Properties.Language.Error;
            CanCancel = true;
            CanFinish = true;
            _logger.LogError(ex, "End cash-in operation failed");
        }

        ticket.ResultText = Status;
        await FinalizeTicketAsync("CashIn", resultCode, success, ticket, print: success);
        try
        {
            if (shouldClose)
            {
                CloseRequested?.Invoke(this, true);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task CancelAsync()
    {
        IsBusy = true;
        CanCancel = false;
        CanFinish = false;
        Status = Properties.Language.CancellingOperation;
        var ticket = new TicketData(Properties.LocalizedText.Get("TicketCashIn"));
        var depositedSection = ticket.AddSection(
            Properties.LocalizedText.Get("TicketDeposited"), "deposited");
        string? resultCode = null;
        var shouldClose = false;
        try
        {
            var response = await _client.CancelCashIn();
            resultCode = response.CashinCancelResponse.result;
            Status = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            // A cancel response can carry several cash sets, and each is added to the same
            // deposited section; the ticket is journaled as unsuccessful and never printed.
            if (response.CashinCancelResponse.Cash != null)
            {
                foreach (var cash in response.CashinCancelResponse.Cash)
                {
                    depositedSection.Add(cash);
                }
            }

            shouldClose = true;
        }
        catch (Exception ex)
        {
            Status = Properties.Language.Error;
            CanCancel = true;
            _logger.LogError(ex, "Cancel cash-in operation failed");
        }

        ticket.ResultText = Status;
        await FinalizeTicketAsync("CashIn", resultCode, success: false, ticket, print: false);
        try
        {
            if (shouldClose)
            {
                CloseRequested?.Invoke(this, false);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set before unsubscribing, so callbacks already queued on the dispatcher see it and
        // return without touching state.
        _disposed = true;
        _client.OnStatusUpdated -= OnCashInStatusUpdated;
    }

    private async Task FinalizeTicketAsync(string operation, string? resultCode, bool success,
        TicketData ticket, bool print)
    {
        // Exceptions from the journal or the printer are logged and swallowed, so the callers
        // still reach their close step and clear IsBusy.
        try
        {
            // Journal recording and ticket printing run off the UI thread.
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

    private void OnCashInStatusUpdated(object? sender, StatusModel status)
    {
        _dispatcher.BeginInvoke(() =>
        {
            if (_disposed)
            {
                return;
            }

            // The running total is divided by 100 for display, so a TotalCents of 1250 becomes
            // 12.50; the device status text replaces Status.
            _depositedAmount = (decimal)status.TotalCents / 100;
            OnPropertyChanged(nameof(DepositedAmount));
            OnPropertyChanged(nameof(DepositedAmountText));
            Status = status.FccStatus;
        });
    }
}

/*
 * Drives a cash replenishment whose source is chosen by an integer origin: 1 uses the entrance,
 * and any other value uses a cassette. StartAsync sends the start request and, if it succeeds,
 * keeps status notifications flowing into the deposited total and status. FinishAsync, or
 * CancelAsync for the entrance only, then detaches that handler, ends the replenishment, rebuilds
 * the totals from the returned cash, writes a ticket to the journal and raises CloseRequested.
 * Finish closes with true and prints on success; cancel closes with false and never prints.
 * IsBusy, CanFinish and CanCancel drive the controls, and Dispose detaches the handler if the
 * window closes early.
 */
using Microsoft.Extensions.Logging;
using PrideVia.Data;
using PrideVia.Solneren;
using PrideVia.Printing;
using PrideVia.Properties;
using System.Windows.Threading;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// Coordinates an FCC replenishment operation.
/// </summary>
public sealed class ReplenishmentViewModel : ViewModelBase, IDisposable
{
    private readonly SolnerenClient _client;
    private readonly ILogger _logger;
    private readonly TicketPrinter _ticketPrinter;
    private readonly TransactionJournal _journal;
    /// <summary>
    /// Value 1 selects entrance replenishment and enables cancel; StartAsync maps 3 and 4 to
    /// cassette 1 and 2, and any other value to cassette 0.
    /// </summary>
    private readonly int _origin;
    /// <summary>
    /// Dispatcher of the constructing thread; notification updates are queued to it.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    /// <summary>
    /// Limits StartAsync to a single run; FinishAsync and CancelAsync do not check it.
    /// </summary>
    private bool _started;
    private bool _disposed;

    private string _status = LocalizedText.Get("WpfOperationInProgress");
    private decimal _depositedAmount;
    private decimal _dispensedAmount;
    private bool _canFinish;
    private bool _canCancel;
    private bool _isBusy;

    /// <summary>
    /// Initializes a replenishment view model.
    /// </summary>
    public ReplenishmentViewModel(
        SolnerenClient client,
        ILogger logger,
        TicketPrinter ticketPrinter,
        TransactionJournal journal,
        int origin)
    {
        _client = client;
        _logger = logger;
        _ticketPrinter = ticketPrinter;
        _journal = journal;
        _origin = origin;
    }

    /// <summary>
    /// Raised when the window should close.
    /// </summary>
    public event EventHandler<bool> CloseRequested;

    /// <summary>
    /// Gets the operation title.
    /// </summary>
    public string Title => LocalizedText.Get("WpfReplenishment");

    /// <summary>
    /// Gets the deposited amount label.
    /// </summary>
    public string DepositedText => LocalizedText.Get("WpfDeposited");

    /// <summary>
    /// Gets the dispensed amount label.
    /// </summary>
    public string DispensedText => LocalizedText.Get("WpfDispensed");

    /// <summary>
    /// Gets the finish text.
    /// </summary>
    public string FinishText => LocalizedText.Get("WpfFinish");

    /// <summary>
    /// Gets the cancel text.
    /// </summary>
    public string CancelText => LocalizedText.Get("WpfCancel");

    /// <summary>
    /// Gets whether the cancel control should be displayed.
    /// </summary>
    public bool ShowCancel => _origin == 1;

    /// <summary>
    /// Gets the formatted deposited amount.
    /// </summary>
    public string DepositedAmountText => LocalizedText.FormatCurrency(_depositedAmount);

    /// <summary>
    /// Gets the formatted dispensed amount.
    /// </summary>
    public string DispensedAmountText => LocalizedText.FormatCurrency(_dispensedAmount);

    /// <summary>
    /// Gets the current operation status.
    /// </summary>
    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Gets whether finishing is available.
    /// </summary>
    public bool CanFinish
    {
        get => _canFinish;
        private set => SetProperty(ref _canFinish, value);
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
    /// Gets whether an operation is running.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// Starts the selected replenishment source.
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
        // Subscribed before the start call so that notifications arriving during it are shown;
        // every failure path below removes the handler again.
        _client.OnStatusUpdated += OnStatusUpdated;

        try
        {
            string response;
            if (_origin == 1)
            {
                var result = await _client.StartReplenishmentFromEntrance();
                response = result.StartReplenishmentFromEntranceResponse.result;
            }
            else
            {
                // For example, origin 4 starts cassette 2, while origin 2 or 0 falls through to 0.
                var cassette = _origin switch
                {
                    3 => 1,
                    4 => 2,
                    _ => 0
                };
                var result = await _client.StartReplenishmentFromCassette(cassette);
                response = result.StartReplenishmentFromCassetteResponse.result;
            }

            // A non-zero code is shown with the raw code in brackets and stops notifications, but
            // Finish stays available so the window can still be ended.
            if (response != "0")
            {
                Status = $"{SolnerenStatusCodes.GetTranslatedResultStatus(response)} ({response})";
                _client.OnStatusUpdated -= OnStatusUpdated;
            }
            CanFinish = true;
            // Cancel is offered only for entrance replenishments that actually started.
            CanCancel = ShowCancel && response == "0";
        }
        catch (Exception ex)
        {
            // Errors leave Finish enabled and set cancel from ShowCancel, so the window can still
            // be ended.
            Status = Language.Error;
            CanFinish = true;
            CanCancel = ShowCancel;
            _client.OnStatusUpdated -= OnStatusUpdated;
            _logger.LogError(ex, "Start replenishment failed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Completes the replenishment operation.
    /// </summary>
    public async Task FinishAsync()
    {
        // Nothing here checks CanFinish or IsBusy; the buttons are disabled through these
        // properties.
        IsBusy = true;
        CanFinish = false;
        CanCancel = false;
        Status = Language.FinishingOperation;
        // Detached before ending so that live updates stop before the total is rebuilt from the
        // end response.
        _client.OnStatusUpdated -= OnStatusUpdated;
        var ticket = new TicketData(LocalizedText.Get("TicketReplenishment"));
        var depositedSection = ticket.AddSection(LocalizedText.Get("TicketDeposited"), "deposited");
        string resultCode = null;
        var success = false;
        var shouldClose = false;

        try
        {
            JalbeNo.CashType cash;
            // The end call matches the start: origin 1 ends the entrance replenishment, and any
            // other origin ends the cassette one.
            if (_origin == 1)
            {
                var result = await _client.EndReplenishmentFromEntrance();
                resultCode = result.EndReplenishmentFromEntranceResponse.result;
                cash = result.EndReplenishmentFromEntranceResponse.Cash;
            }
            else
            {
                var result = await _client.EndReplenishmentFromCassette();
                resultCode = result.EndReplenishmentFromCassetteResponse.result;
                cash = result.EndReplenishmentFromCassetteResponse.Cash;
            }

            Status = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            // Only "0" counts as success, and that decides both the journal flag and printing.
            success = resultCode == "0";

            // The returned cash goes on the ticket before the total is computed. The total is
            // replaced only when the response carries denominations; otherwise the last notified
            // total stays on screen.
            depositedSection.Add(cash);
            if (cash?.Denomination != null)
            {
                // Sums EUR denominations only: fv "1000" with Piece "2" gives 2000 / 100 = 20.00.
                _depositedAmount = cash.Denomination.Where(_ => _.cc == "EUR").Sum(_ =>
                    (decimal)(int.Parse(_.fv) * int.Parse(_.Piece)) / 100);
                OnAmountsChanged();
            }
            // Set even for non-zero results, so the window closes with true after any end call
            // that returned; only an exception keeps it open.
            shouldClose = true;
        }
        catch (Exception ex)
        {
            // Re-enables the controls so Finish can be tried again.
            success = false;
            Status = Language.Error;
            CanFinish = true;
            CanCancel = ShowCancel;
            _logger.LogError(ex, "End replenishment failed");
        }

        ticket.ResultText = Status;
        // Journaled on every path but printed only on success; resultCode stays null if the end
        // call threw.
        await FinalizeTicketAsync("Replenishment", resultCode, success, ticket, success);

        try
        {
            // IsBusy is cleared in finally even if a CloseRequested handler throws.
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

    /// <summary>
    /// Cancels an entrance replenishment operation.
    /// </summary>
    public async Task CancelAsync()
    {
        // Cassette origins send no cancel request: the window closes with false and no ticket is
        // written.
        if (!ShowCancel)
        {
            CloseRequested?.Invoke(this, false);
            return;
        }

        IsBusy = true;
        CanFinish = false;
        CanCancel = false;
        Status = Language.CancellingOperation;
        // Live updates stop here so that the totals are rebuilt only from the cancel response.
        _client.OnStatusUpdated -= OnStatusUpdated;
        var ticket = new TicketData(LocalizedText.Get("TicketReplenishment"));
        var depositedSection = ticket.AddSection(LocalizedText.Get("TicketDeposited"), "deposited");
        // Both sections exist because the cancel response is split by cash type below.
        var dispensedSection = ticket.AddSection(LocalizedText.Get("TicketDispensed"), "dispensed");
        string resultCode = null;
        var shouldClose = false;

        try
        {
            var result = await _client.CancelReplenishmentFromEntrance();
            resultCode = result.ReplenishmentFromEntranceCancelResponse.result;
            Status = SolnerenStatusCodes.GetTranslatedResultStatus(resultCode);
            // Reset so that the response totals replace the notified ones instead of adding to
            // them; if Cash is null, both totals show zero.
            _depositedAmount = 0;
            _dispensedAmount = 0;

            if (result.ReplenishmentFromEntranceCancelResponse.Cash != null)
            {
                foreach (var cash in result.ReplenishmentFromEntranceCancelResponse.Cash)
                {
                    if (cash.Denomination == null)
                    {
                        continue;
                    }

                    if (cash.type == "1")
                    {
                        depositedSection.Add(cash);
                    }
                    else if (cash.type == "2")
                    {
                        dispensedSection.Add(cash);
                    }

                    // EUR only, face value times pieces over 100; for example, fv "50" with Piece
                    // "4" gives 2.00. Type "1" adds to deposited and "2" to dispensed; other types
                    // reach neither the totals nor the ticket sections.
                    foreach (var d in cash.Denomination.Where(_ => _.cc == "EUR"))
                    {
                        var amount = (decimal)(int.Parse(d.fv) * int.Parse(d.Piece)) / 100;
                        if (cash.type == "1")
                        {
                            _depositedAmount += amount;
                        }

                        if (cash.type == "2")
                        {
                            _dispensedAmount += amount;
                        }
                    }
                }
            }

            // Raised even when no cash was returned, so the reset to zero becomes visible.
            OnAmountsChanged();
            shouldClose = true;
        }
        catch (Exception ex)
        {
            // On error both buttons return and the window stays open; CanCancel is set to true
            // here because only entrance origins reach this point.
            Status = Language.Error;
            CanFinish = true;
            CanCancel = true;
            _logger.LogError(ex, "Cancel replenishment failed");
        }

        ticket.ResultText = Status;
        // A cancelled replenishment is journaled as unsuccessful whatever its result code, and it
        // is never printed.
        await FinalizeTicketAsync("Replenishment", resultCode, false, ticket, false);

        try
        {
            if (shouldClose)
            {
                // Closes with false once the cancel call has returned, whatever its result code.
                CloseRequested?.Invoke(this, false);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Once set, queued notification callbacks return without touching any state.
        _disposed = true;

        _client.OnStatusUpdated -= OnStatusUpdated;
    }

    /// <summary>
    /// Persists and prints the replenishment ticket.
    /// </summary>
    async Task FinalizeTicketAsync(string operation, string resultCode, bool success, TicketData ticket, bool print)
    {
        try
        {
            // Runs the journal and printer on the thread pool; their exceptions are logged, so
            // closing proceeds even if printing fails.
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
    /// Updates visible values from FCC notifications.
    /// </summary>
    void OnStatusUpdated(object sender, StatusModel status)
    {
        _dispatcher.BeginInvoke(() =>
        {
            if (_disposed)
            {
                return;
            }

            // TotalCents / 100, so 4250 becomes 42.50; notifications never touch the dispensed
            // total.
            _depositedAmount = (decimal)status.TotalCents / 100;
            OnAmountsChanged();
            Status = status.FccStatus;
            // Keeps Finish enabled, and Cancel too for entrance origins, while the device reports
            // progress.
            CanFinish = true;
            CanCancel = ShowCancel;
        });
    }

    /// <summary>
    /// Notifies amount property changes.
    /// </summary>
    void OnAmountsChanged()
    {
        // Both texts are computed from plain fields, so the changes have to be announced
        // explicitly after every amount update.
        OnPropertyChanged(nameof(DepositedAmountText));
        OnPropertyChanged(nameof(DispensedAmountText));
    }
}

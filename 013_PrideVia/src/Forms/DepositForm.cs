/*
 * Runs a cash deposit on the machine behind SolnerenClient as a modal dialog. Deposit fills the
 * amount labels and shows the form, and the form's Load handler then calls StartOperation.
 * StartOperation subscribes to status events and sends the amount in cents to Change. While that
 * call is pending, status events update the running deposited total. When the call completes, the
 * handler is removed, the response's cash lists are totalled, the labels and buttons are set from
 * them, and on success the dialog closes with OK.
 */
using PrideVia.Solneren;
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Forms;

namespace PrideVia.Forms
{
    public partial class DepositForm : Form
    {
        private readonly ILogger _logger;
        private readonly SolnerenClient client;
        /// <summary>
        /// Set by Deposit before ShowDialog and read by the Load handler, so Deposit must run first
        /// or StartOperation receives 0.
        /// </summary>
        private decimal targetAmount;
        /// <summary>
        /// Written first by status events and then recomputed from the final response's cash list.
        /// </summary>
        private decimal depositedAmount;
        private decimal dispensedAmount;

        // Constructor
        public DepositForm(ILogger<DepositForm> logger, SolnerenClient gloryclient)
        {
            _logger = logger;
            client = gloryclient;

            InitializeComponent();
            // Both buttons stay disabled until a status event or the completion arrives, so the
            // user can neither close nor cancel before anything has happened.
            btOK.Enabled = false;
            btCancel.Enabled = false;
        }

        // Event handler for status updates
        private void OnPaymentStatusUpdated(object sender, StatusModel status)
        {
            // Update the UI
            BeginInvoke(new Action(() =>
            {
                // TotalCents is cast to decimal before dividing so cents are kept: 1250 becomes
                // 12.50.
                depositedAmount = (decimal)status.TotalCents / 100;
                lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture); ;
                lbStatus.Text = status.FccStatus;
                // While the machine is busy only cancel is offered.
                btOK.Enabled = false;
                btCancel.Enabled = true;
            }));
        }
        // Start the operation
        public void StartOperation(decimal amount)
        {
            _logger.BeginScope("StartDepositOperation");
            // Send the message to the machine and start the operation
            int amountcents = (int)(amount * 100);
            // The cast truncates toward zero, so 12.345 becomes 1234 cents.
            _logger.LogInformation("Deposit amount: " + amountcents);

            lbStatus.Text = Properties.Language.StartingOperation;

            // The handler is attached before Change is called so that status events raised during
            // the call reach this form; the continuation detaches it again.
            client.OnStatusUpdated += OnPaymentStatusUpdated;
            client.Change(amountcents)
            .ContinueWith(task =>
            {
                // The continuation does not run on the UI thread, which is why every control
                // update below goes through BeginInvoke.
                client.OnStatusUpdated -= OnPaymentStatusUpdated;
                string paymentStatus = "Unknown";
                bool failed = false;
                if (task.IsFaulted)
                {
                    _logger.LogError("Deposit failed: " + task.Exception?.Message);
                    paymentStatus = Properties.Language.Error;
                    failed = true;
                }
                else
                {
                    var response = task.Result;
                    paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(response.ChangeResponse.result);
                    // Only result "0" counts as success; any other code shows its translated
                    // status and leaves the dialog open.
                    failed = response.ChangeResponse.result != "0";
                    if (response.ChangeResponse.Cash != null)
                    {
                        // Totals are rebuilt from the response alone. If Cash is null, the
                        // deposited value from the last status event and the earlier dispensed
                        // value are shown instead.
                        dispensedAmount = 0;
                        depositedAmount = 0;
                        foreach (var cash in response.ChangeResponse.Cash)
                        {
                            if (cash.Denomination != null)
                                foreach (var denom in cash.Denomination)
                                {
                                    // Only EUR entries are counted: type "1" adds to deposited and
                                    // type "2" adds to dispensed. Each entry adds fv times Piece
                                    // in cents, so fv "200" with Piece "3" adds 600/100 = 6.00.
                                    if (denom.cc == "EUR")
                                    {
                                        if (cash.type == "1")
                                            depositedAmount += (decimal)(int.Parse(denom.fv) * int.Parse(denom.Piece)) / 100;
                                        if (cash.type == "2")
                                            dispensedAmount += (decimal)(int.Parse(denom.fv) * int.Parse(denom.Piece)) / 100;
                                    }
                                }
                        }
                    }
                }
                // Update the UI
                BeginInvoke(new Action(() =>
                {
                    lbStatus.Text = paymentStatus;
                    lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture); ;
                    lbDispensed.Text = dispensedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture); ;
                    // Both buttons are enabled so a failed run can be closed with OK; on success,
                    // setting DialogResult closes the modal dialog at once.
                    btOK.Enabled = true;
                    btCancel.Enabled = true;
                    if (!failed)
                        DialogResult = DialogResult.OK;
                }));
            });
        }

        // Deposit
        public void Deposit(Form parent, decimal amount)
        {
            // Stored for the Load handler, which runs only once ShowDialog displays the form.
            targetAmount = amount;
            lbAmount.Text = amount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            lbDeposited.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            lbDispensed.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            TopMost = true;
            // Blocks until DialogResult is set, either by btOK_Click or by a successful operation.
            ShowDialog(parent);
        }

        // OK button
        private void btOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        // Cancel the operation
        private void btCancel_Click(object sender, EventArgs e)
        {
            // Only asks the machine to stop; closing the form is left to the Change continuation
            // or the OK button.
            _logger.BeginScope("btCancelDeposit_Click");
            // Cancel the operation
            lbStatus.Text = Properties.Language.CancellingOperation;
            client.ChangeCancel()
            .ContinueWith(task =>
            {
                // On a faulted cancel the status handler stays attached and the label keeps the
                // cancelling text.
                if (task.IsFaulted)
                {
                    _logger.LogError("Cancel failed: " + task.Exception?.Message);
                    return;
                }
                client.OnStatusUpdated -= OnPaymentStatusUpdated;
                var response = task.Result;
                // Result "0" changes nothing here; in every non-faulted case the handler is
                // removed, so later status events no longer update the labels.
                if (response.ChangeCancelResponse.result != "0")
                    BeginInvoke(new Action(() =>
                    {
                        lbStatus.Text = SolnerenStatusCodes.GetTranslatedResultStatus(response.ChangeCancelResponse.result);
                    }));
            });
        }

        // Form load
        private void DepositForm_Load(object sender, EventArgs e)
        {
            // Runs when ShowDialog first shows the form, after Deposit has set targetAmount.
            StartOperation(targetAmount);
        }
    }
}

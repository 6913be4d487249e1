/*
 * Runs a cash payout on the machine behind SolnerenClient as a modal dialog, using the same Change
 * call as a deposit but with a negative amount. Dispense fills the labels and shows the form, and
 * its Load handler calls StartOperation. While the call is pending, status events change only the
 * status text. The completion handler totals the type "2" EUR cash in the response, shows the
 * result and closes the dialog with OK on success.
 */
using PrideVia.Solneren;
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Forms;

namespace PrideVia.Forms
{
    public partial class DispenseForm : Form
    {
        private readonly ILogger _logger;
        private readonly SolnerenClient client;
        /// <summary>
        /// Set by Dispense and read by the Load handler; it holds a positive amount, which is
        /// negated only when sent.
        /// </summary>
        private decimal targetAmount;
        private decimal dispensedAmount;

        // Constructor
        public DispenseForm(ILogger<DispenseForm> logger, SolnerenClient gloryclient)
        {
            _logger = logger;
            client = gloryclient;

            InitializeComponent();
            // Kept disabled until a status event or the completion enables them.
            btOK.Enabled = false;
            btCancel.Enabled = false;
        }

        // Event handler for status updates
        private void OnPaymentStatusUpdated(object sender, StatusModel status)
        {
            // Update the UI
            BeginInvoke(new Action(() =>
            {
                // Status events here carry no amount for display, so only the status text changes
                // and cancel becomes available.
                lbStatus.Text = status.FccStatus;
                btOK.Enabled = false;
                btCancel.Enabled = true;
            }));
        }
        // Start the operation
        public void StartOperation(decimal amount)
        {
            _logger.BeginScope("StartDispenseOperation");
            // Send the message to the machine and start the operation
            int amountcents = -(int)(amount * 100);
            // Negation turns the request into a payout: 12.50 is sent as -1250. Truncation toward
            // zero happens before negation, so 12.345 becomes -1234.
            _logger.LogInformation("Dispense amount: " + amountcents);

            lbStatus.Text = Properties.Language.StartingOperation;

            // Attached before Change so progress events reach this form, and detached in the
            // continuation and after a non-faulted cancel.
            client.OnStatusUpdated += OnPaymentStatusUpdated;
            client.Change(amountcents)
            .ContinueWith(task =>
            {
                client.OnStatusUpdated -= OnPaymentStatusUpdated;
                string paymentStatus = "Unknown";
                bool failed = false;
                if (task.IsFaulted)
                {
                    _logger.LogError("Dispense failed: " + task.Exception?.Message);
                    paymentStatus = Properties.Language.Error;
                    failed = true;
                }
                else
                {
                    // Reading the result or parsing fv and Piece can throw. Any such exception is
                    // logged and treated like a failed call, so the dialog still gets its final UI
                    // update.
                    try
                    {
                    var response = task.Result;
                    paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(response.ChangeResponse.result);
                    // Only result "0" is treated as success.
                    failed = response.ChangeResponse.result != "0";
                    if (response.ChangeResponse.Cash != null)
                    {
                        // Reset so the shown total comes only from this response; when Cash is
                        // null the earlier value, 0 on a fresh form, is shown.
                        dispensedAmount = 0;
                        foreach (var cash in response.ChangeResponse.Cash)
                        {
                            if (cash.Denomination != null)
                                foreach (var denom in cash.Denomination)
                                {
                                    // Only EUR entries of type "2" count, and each adds fv times
                                    // Piece in cents, so fv "500" with Piece "2" adds 10.00.
                                    if (denom.cc == "EUR")
                                    {
                                        if (cash.type == "2")
                                            dispensedAmount += (decimal)(int.Parse(denom.fv) * int.Parse(denom.Piece)) / 100;
                                    }
                                }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Dispense failed: " + ex.Message);
                        paymentStatus = Properties.Language.Error;
                        failed = true;
                    }
                }
                // Update the UI
                BeginInvoke(new Action(() =>
                {
                    lbStatus.Text = paymentStatus;
                    lbDispensed.Text = dispensedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture); ;
                    // Both buttons are enabled after completion. On success, DialogResult closes
                    // the dialog at once; otherwise the user reads the status and closes it with
                    // OK.
                    btOK.Enabled = true;
                    btCancel.Enabled = true;
                    if (!failed)
                        DialogResult = DialogResult.OK;
                }));
            });
        }

        // Dispense
        public void Dispense(Form parent, decimal amount)
        {
            // Must run before ShowDialog because the Load handler reads targetAmount.
            targetAmount = amount;
            lbAmount.Text = amount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            lbDispensed.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            // Keeps the dialog above other windows while the machine works.
            TopMost = true;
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
            // Sends a cancel request without closing the form; closing is left to the Change
            // continuation or the OK button.
            _logger.BeginScope("btCancelDispense_Click");
            // Cancel the operation
            lbStatus.Text = Properties.Language.CancellingOperation;
            client.ChangeCancel().ContinueWith(task =>
            {
                // On a faulted cancel the handler stays attached and the status keeps the
                // cancelling text.
                if (task.IsFaulted)
                {
                    _logger.LogError("Cancel failed: " + task.Exception?.Message);
                    return;
                }
                client.OnStatusUpdated -= OnPaymentStatusUpdated;
                var response = task.Result;
                // Any result other than "0" replaces the status with its translation; "0" leaves
                // the label unchanged.
                if (response.ChangeCancelResponse.result != "0")
                    BeginInvoke(new Action(() =>
                    {
                        lbStatus.Text = SolnerenStatusCodes.GetTranslatedResultStatus(response.ChangeCancelResponse.result);
                    }));
            });
        }

        // Form load
        private void DispenseForm_Load(object sender, EventArgs e)
        {
            // Starts the payout as soon as the form is first shown.
            StartOperation(targetAmount);
        }
    }
}

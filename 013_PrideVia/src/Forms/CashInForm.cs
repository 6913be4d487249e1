/*
 * Runs a modal cash-in dialog on the SolnerenClient. CashIn shows the form, and its Load handler
 * subscribes to status updates and starts the cash-in. The dialog ends when the end or cancel
 * request completes and sets DialogResult. Each client call continues on a background task and
 * hands its label and button changes back to the UI thread with BeginInvoke. The live status
 * handler and the end result share depositedAmount, which CashIn returns with depositedCash only
 * on OK.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Windows.Forms;
using PrideVia.Solneren;
using PrideVia.Properties;

namespace PrideVia.Forms {
    public partial class CashInForm : Form {

        protected readonly SolnerenClient client;
        protected readonly ILogger _logger;
        /// <summary>
        /// Cash breakdown from the end response; it stays null unless the end result carries
        /// denominations.
        /// </summary>
        private JalbeNo.CashType depositedCash;
        private decimal depositedAmount;

        public CashInForm(ILogger<ReplenishmentForm> logger, SolnerenClient solnerenClient) {
            client = solnerenClient;
            _logger = logger;
            InitializeComponent();
            // Both buttons stay disabled until the start request completes and decides which of
            // them may be used.
            btEndReplenishment.Enabled = false;
            btCancel.Enabled = false;
        }

        private void OnCashInStatusUpdated(object sender, StatusModel status) {
            BeginInvoke(new Action(() => {
                // TotalCents is divided by 100 as a decimal, so 1250 cents shows as 12.50 in the
                // current culture's currency format.
                depositedAmount = (decimal)status.TotalCents / 100;
                lbDeposited.Text = depositedAmount.ToString("C", CultureInfo.CurrentCulture);
                lbStatus.Text = status.FccStatus;
            }));
        }

        public void StartCashInOperation() {
            _logger.BeginScope(nameof(StartCashInOperation));
            lbStatus.Text = Language.StartingOperation;
            btCancel.Enabled = false;
            btEndReplenishment.Enabled = false;

            // The continuation runs off the UI thread, so here it only works out failed and
            // paymentStatus and touches controls inside BeginInvoke.
            client.StartCashIn().ContinueWith(task => {
                var failed = false;
                var paymentStatus = "Unknown";

                if (task.IsFaulted) {
                    _logger.LogError("StartCashInOperation failed: " + task.Exception?.Message);
                    paymentStatus = Language.Error;
                    failed = true;
                } else {
                    var result = task.Result;
                    paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.StartCashinResponse.result) + "(" + result.StartCashinResponse.result + ")";
                    // Result code "0" is the only success; any other code shows its translated
                    // text followed by the code in parentheses.
                    failed = result.StartCashinResponse.result != "0";
                }

                BeginInvoke(new Action(() => {
                    if (failed) {
                        lbStatus.Text = paymentStatus;
                    }

                    lbDeposited.Text = 0.ToString("C", CultureInfo.CurrentCulture);
                    // Cancel is re-enabled even after a failure, since the form has no control
                    // box, while End needs a successful start.
                    btCancel.Enabled = true;
                    btEndReplenishment.Enabled = !failed;
                }));
            });
        }

        public void EndCashInOperation() {
            _logger.BeginScope(nameof(EndCashInOperation));
            lbStatus.Text = Language.FinishingOperation;
            btCancel.Enabled = false;
            btEndReplenishment.Enabled = false;

            client.EndCashIn().ContinueWith(task => {
                var paymentStatus = "Unknown";

                if (task.IsFaulted) {
                    _logger.LogError("EndCashInOperation failed: " + task.Exception?.Message);
                    paymentStatus = Language.Error;
                } else {
                    var result = task.Result;
                    paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.EndCashinResponse.result);

                    if (result.EndCashinResponse.Cash != null && result.EndCashinResponse.Cash.Denomination != null) {
                        depositedCash = result.EndCashinResponse.Cash;
                        depositedAmount = 0;
                        // Only EUR denominations count; each adds face value times piece count in
                        // cents, so fv "500" with Piece "3" adds 1500 / 100m = 15.00.
                        foreach (var den in result.EndCashinResponse.Cash.Denomination) {
                            if (den.cc == "EUR") {
                                depositedAmount += int.Parse(den.fv) * int.Parse(den.Piece) / 100m;
                            }
                        }
                    }
                }

                BeginInvoke(new Action(() => {
                    lbStatus.Text = paymentStatus;
                    lbDeposited.Text = depositedAmount.ToString("C", CultureInfo.CurrentCulture);
                    // Setting DialogResult closes the modal dialog, so ShowDialog in CashIn
                    // returns OK after either branch above.
                    DialogResult = DialogResult.OK;
                }));
            });
        }

        public (decimal, JalbeNo.CashType) CashIn(Form parent) {
            lbDeposited.Text = 0.ToString("C", CultureInfo.CurrentCulture);

            TopMost = true;
            // ShowDialog raises Load, which starts the cash-in, and blocks until a DialogResult is
            // set.
            if (ShowDialog(parent) == DialogResult.OK) {
                return (depositedAmount, depositedCash);
            } else {
                return (decimal.Zero, null);
            }
        }

        private void btCancel_Click(object sender, EventArgs e) {
            _logger.BeginScope("btCancelCashIn_Click");
            lbStatus.Text = Language.CancellingOperation;
            btCancel.Enabled = false;
            btEndReplenishment.Enabled = false;

            client.CancelCashIn().ContinueWith(task => {
                var failed = false;
                var paymentStatus = "Unknown";

                if (task.IsFaulted) {
                    _logger.LogError("CancelCashIn failed: " + task.Exception?.Message);
                    paymentStatus = Language.Error;
                    failed = true;
                } else {
                    var result = task.Result;
                    paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.CashinCancelResponse.result);
                    failed = result.CashinCancelResponse.result != "0";
                }

                BeginInvoke(new Action(() => {
                    if (failed) {
                        lbStatus.Text = paymentStatus;
                    }

                    lbDeposited.Text = depositedAmount.ToString("C", CultureInfo.CurrentCulture);
                    // Cancel makes CashIn return zero and null, whatever the cancel result code
                    // was.
                    DialogResult = DialogResult.Cancel;
                }));
            });
        }

        private void CashInForm_Load(object sender, EventArgs e) {
            // Subscribing before the start request lets status updates reach the labels;
            // FormClosed removes the handler again.
            client.OnStatusUpdated += OnCashInStatusUpdated;
            StartCashInOperation();
        }

        private void btEndCashIn_Click(object sender, EventArgs e) {
            EndCashInOperation();
        }

        private void CashInForm_FormClosed(object sender, FormClosedEventArgs e) {
            client.OnStatusUpdated -= OnCashInStatusUpdated;
        }
    }
}

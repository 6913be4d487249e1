/*
 * Runs one replenishment session against a cash device through SolnerenClient, showing live
 * deposited totals and the device status in a modal form. Replenish stores the origin code and
 * opens the dialog. Its Load handler then starts the session, subscribing to status updates and
 * calling either the entrance or the cassette start method. Ending or cancelling unsubscribes,
 * calls the matching client method, rebuilds the totals from the returned denominations and closes
 * with OK or Cancel. Client calls finish in ContinueWith callbacks, and control changes are
 * marshalled back with BeginInvoke. The amount fields are shared between the status handler and
 * these callbacks.
 */
using PrideVia.Solneren;
using PrideVia.Properties;
using JalbeNo;
using Microsoft.Extensions.Logging;
using System;
using System.Drawing.Text;
using System.Windows.Forms;


namespace PrideVia.Forms
{
    public partial class ReplenishmentForm : Form
    {
        protected readonly SolnerenClient client;
        protected readonly ILogger _logger;

        /// <summary>
        /// A value of 1 selects the entrance methods, and any other value selects the cassette
        /// methods. Replenish must set it before ShowDialog, because the Load handler reads it to
        /// decide which session to start and whether cancel is visible.
        /// </summary>
        private int _origin = 0;

        /// <summary>
        /// Held in currency units, that is cents divided by 100. Each status update overwrites
        /// them, and so does any end or cancel response that carries cash data. When a response
        /// carries none, the last status-derived value is shown again.
        /// </summary>
        private decimal depositedAmount;
        private decimal dispensedAmount;


        /// <summary>
        /// Both buttons start disabled and are enabled only when a status update or the start
        /// response arrives, so ending or cancelling can't begin before the device has answered.
        /// </summary>
        public ReplenishmentForm(ILogger<ReplenishmentForm> logger, SolnerenClient solnerenClient)
        {
            this.client = solnerenClient;
            _logger = logger;
            InitializeComponent();
            btEndReplenishment.Enabled = false;
            btCancel.Enabled = false;
        }

        /// <summary>
        /// Raised by the client, so BeginInvoke queues the work onto the form's thread before any
        /// control is touched. Example: TotalCents 12345 becomes 123.45 and is shown as currency in
        /// the current culture.
        /// </summary>
        private void OnCashInStatusUpdated(object sender, StatusModel status)
        {
            BeginInvoke(new Action(() =>
            {
                depositedAmount = (decimal)status.TotalCents / 100;
                lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                lbStatus.Text = status.FccStatus;
                btEndReplenishment.Enabled = true;
                btCancel.Enabled = true;
            }));
        }

        /// <summary>
        /// Subscribing before the start call lets updates raised while the call is pending reach
        /// the form. The running total comes from those updates. The start response only sets the
        /// error text and decides whether the subscription is dropped.
        /// </summary>
        public void StartReplenishmentOperation()
        {
            _logger.BeginScope("StartReplenishmentOperation");
            lbStatus.Text = Language.StartingOperation;
            client.OnStatusUpdated += OnCashInStatusUpdated;
            if (_origin == 1)
                client.StartReplenishmentFromEntrance().ContinueWith(task =>
                {
                    bool failed = false;
                    string paymentStatus = "Unknown";
                    if (task.IsFaulted)
                    {
                        _logger.LogError($"Replenishment failed: {task.Exception?.Message}");
                        paymentStatus = Language.Error;
                        failed = true;

                    }
                    else
                    {
                        var result = task.Result;
                        // A result of "0" means success, and any other string counts as failure.
                        // On failure, the translated text followed by the raw code in brackets
                        // replaces the status line.
                        paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.StartReplenishmentFromEntranceResponse.result) + " (" + result.StartReplenishmentFromEntranceResponse.result + ")";
                        failed = result.StartReplenishmentFromEntranceResponse.result != "0";
                    }
                    BeginInvoke(new Action(() =>
                    {
                        if (failed)
                        {
                            lbStatus.Text = paymentStatus;
                        }
                        lbDeposited.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        lbDispensed.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        // On failure the status subscription is removed so later updates can't
                        // replace the error text. In this branch cancel is enabled whether or not
                        // the start succeeded.
                        if (failed)
                        {
                            client.OnStatusUpdated -= OnCashInStatusUpdated;
                            btCancel.Enabled = true;
                        }
                        else
                        {
                            btCancel.Enabled = true;
                        }
                        btEndReplenishment.Enabled = true;
                    }));
                });
            else
            {
                // Maps the origin to the cassette mode argument: 2 gives 0, 3 gives 1 and 4 gives
                // 2. Any other non-1 origin, such as 0, keeps the default mode 0.
                var cassetteMode = 0;

                if (_origin == 2)
                    cassetteMode = 0;
                if (_origin == 3)
                    cassetteMode = 1;
                if (_origin == 4)
                    cassetteMode = 2;
                client.StartReplenishmentFromCassette(cassetteMode).ContinueWith(task =>
                {
                    bool failed = false;
                    string paymentStatus = "Unknown";
                    if (task.IsFaulted)
                    {
                        _logger.LogError($"Replenishment failed: {task.Exception?.Message}");
                        paymentStatus = Language.Error;
                        failed = true;
                    }
                    else
                    {
                        var result = task.Result;
                        paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.StartReplenishmentFromCassetteResponse.result) + "(" + result.StartReplenishmentFromCassetteResponse.result + ")";
                        failed = result.StartReplenishmentFromCassetteResponse.result != "0";
                        if (failed)
                        {
                            _logger.LogError($"Replenishment failed: {result.StartReplenishmentFromCassetteResponse.result}");
                        }
                    }
                    BeginInvoke(new Action(() =>
                    {
                        if (failed)
                        {
                            lbStatus.Text = paymentStatus;
                        }
                        lbDeposited.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        lbDispensed.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        // Unlike the entrance branch, a failed cassette start disables cancel. For
                        // cassette origins the Load handler hides that button anyway.
                        if (failed)
                        {
                            client.OnStatusUpdated -= OnCashInStatusUpdated;
                            btCancel.Enabled = false;
                        }
                        else
                        {
                            btCancel.Enabled = true;
                        }
                        // End is enabled after either outcome, and its callback closes the dialog
                        // even when the end call fails.
                        btEndReplenishment.Enabled = true;
                    }));
                });
            }
        }

        /// <summary>
        /// Unsubscribes first, so no late status update changes the labels or re-enables the
        /// buttons while the end call is pending. The dialog closes with OK whether or not the
        /// device reports success; a failure only changes the status text.
        /// </summary>
        public void EndReplenishmentOperation()
        {
            _logger.BeginScope("EndReplenishmentOperation");
            lbStatus.Text = Language.FinishingOperation;
            client.OnStatusUpdated -= OnCashInStatusUpdated;

            btCancel.Enabled = false;
            btEndReplenishment.Enabled = false;

            if (_origin == 1)
                client.EndReplenishmentFromEntrance().ContinueWith(task =>
                {
                    string paymentStatus = "Unknown";
                    bool failed = false;
                    if (task.IsFaulted)
                    {
                        _logger.LogError($"EndReplenishment failed: {task.Exception?.Message}");
                        paymentStatus = Language.Error;
                        failed = true;
                    }
                    else
                    {
                        var result = task.Result;
                        paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.EndReplenishmentFromEntranceResponse.result);
                        failed = result.EndReplenishmentFromEntranceResponse.result != "0";
                        // Totals are rebuilt only when Cash and its Denomination list are both
                        // present. Only EUR entries count, each adding fv times Piece in cents.
                        // Example: fv "200" with Piece "5" gives 1000 cents, which adds 10.00.
                        // Dispensed is reset to 0 and nothing adds to it here.
                        if (result.EndReplenishmentFromEntranceResponse.Cash != null && result.EndReplenishmentFromEntranceResponse.Cash.Denomination != null)
                        {
                            dispensedAmount = 0;
                            depositedAmount = 0;
                            foreach (var denominationType in result.EndReplenishmentFromEntranceResponse.Cash.Denomination)
                            {
                                if (denominationType.cc == "EUR")
                                {
                                    var amount = int.Parse(denominationType.fv) * int.Parse(denominationType.Piece);
                                    depositedAmount += (decimal)amount / 100;
                                }
                            }
                        }
                    }
                    BeginInvoke(new Action(() =>
                    {
                        if (failed)
                        {
                            lbStatus.Text = paymentStatus;
                        }
                        lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        lbDispensed.Text = dispensedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        btCancel.Enabled = true;
                        btEndReplenishment.Enabled = true;

                        DialogResult = DialogResult.OK;
                    }));
                });
            else
            {
                client.EndReplenishmentFromCassette().ContinueWith(task =>
                {
                    string paymentStatus = "Unknown";
                    bool failed = false;
                    if (task.IsFaulted)
                    {
                        _logger.LogError($"EndReplenishment failed: {task.Exception?.Message}");
                        paymentStatus = Language.Error;
                        failed = true;
                    }
                    else
                    {
                        var result = task.Result;
                        paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.EndReplenishmentFromCassetteResponse.result);
                        failed = result.EndReplenishmentFromCassetteResponse.result != "0";
                        // Same totalling as the entrance branch: only EUR entries count, each
                        // adding fv times Piece in cents, and the sum is divided by 100.
                        if (result.EndReplenishmentFromCassetteResponse.Cash != null && result.EndReplenishmentFromCassetteResponse.Cash.Denomination != null)
                        {
                            dispensedAmount = 0;
                            depositedAmount = 0;
                            foreach (var denominationType in result.EndReplenishmentFromCassetteResponse.Cash.Denomination)
                            {
                                if (denominationType.cc == "EUR")
                                {
                                    var amount = int.Parse(denominationType.fv) * int.Parse(denominationType.Piece);
                                    depositedAmount += (decimal)amount / 100;
                                }
                            }
                        }
                    }
                    BeginInvoke(new Action(() =>
                    {
                        if (failed)
                        {
                            lbStatus.Text = paymentStatus;
                        }
                        lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        lbDispensed.Text = dispensedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        btCancel.Enabled = true;
                        btEndReplenishment.Enabled = true;

                        DialogResult = DialogResult.OK;
                    }));
                });
            }
        }

        /// <summary>
        /// Labels are zeroed before showing so amounts from an earlier use of this instance don't
        /// appear. ShowDialog blocks until end or cancel closes the form, and its result is
        /// discarded here.
        /// </summary>
        public void Replenish(Form parent, int origin)
        {
            _origin = origin;

            lbDeposited.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            lbDispensed.Text = 0.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
            TopMost = true;
            ShowDialog(parent);
        }

        /// <summary>
        /// Only an entrance session asks the device to cancel. For other origins the dialog just
        /// closes with Cancel and no client call is made, though Load hides the button for those
        /// origins.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {

            if (_origin == 1)
            {
                _logger.BeginScope("btCancelReplenishment_Click");
                lbStatus.Text = Language.CancellingOperation;
                client.OnStatusUpdated -= OnCashInStatusUpdated;

                client.CancelReplenishmentFromEntrance().ContinueWith(task =>
                {
                    string paymentStatus = "Unknown";
                    if (task.IsFaulted)
                    {

                        _logger.LogError($"CancelReplenishment failed: {task.Exception?.Message}");
                        paymentStatus = Language.Error;
                    }
                    else
                    {
                        var result = task.Result;
                        paymentStatus = SolnerenStatusCodes.GetTranslatedResultStatus(result.ReplenishmentFromEntranceCancelResponse.result);
                        // The cancel response holds several cash entries, and only EUR
                        // denominations count. Type "1" entries add to deposited and type "2"
                        // entries add to dispensed, each adding fv times Piece cents. Example: a
                        // type "2" entry with fv "50" and Piece "4" adds 2.00 to dispensed.
                        if (result.ReplenishmentFromEntranceCancelResponse.Cash != null && result.ReplenishmentFromEntranceCancelResponse.Cash != null)
                        {
                            dispensedAmount = 0;
                            depositedAmount = 0;
                            foreach (var cashType in result.ReplenishmentFromEntranceCancelResponse.Cash)
                            {
                                if (cashType.Denomination != null)
                                    foreach (var denominationType in cashType.Denomination)
                                    {
                                        if (denominationType.cc == "EUR")
                                        {
                                            if (cashType.type == "1")
                                            {
                                                var amount = int.Parse(denominationType.fv) * int.Parse(denominationType.Piece);
                                                depositedAmount += (decimal)amount / 100;
                                            }
                                            if (cashType.type == "2")
                                            {
                                                var amount = int.Parse(denominationType.fv) * int.Parse(denominationType.Piece);
                                                dispensedAmount += (decimal)amount / 100;
                                            }
                                        }
                                    }
                            }
                        }
                    }
                    BeginInvoke(new Action(() =>
                    {
                        // Unlike start and end, this callback shows the translated result even on
                        // success, then closes the dialog with Cancel.
                        lbStatus.Text = paymentStatus;
                        lbDeposited.Text = depositedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        lbDispensed.Text = dispensedAmount.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                        btCancel.Enabled = true;
                        btEndReplenishment.Enabled = true;

                        DialogResult = DialogResult.Cancel;
                    }));
                });

                
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Runs when ShowDialog first shows the form, so opening the dialog starts a replenishment
        /// with no further call, using whatever origin Replenish stored.
        /// </summary>
        private void CashInForm_Load(object sender, EventArgs e)
        {
            if (_origin != 1)
                btCancel.Visible = false;
            StartReplenishmentOperation();
        }

        private void btEndCashIn_Click(object sender, EventArgs e)
        {
            EndReplenishmentOperation();
        }
    }

}

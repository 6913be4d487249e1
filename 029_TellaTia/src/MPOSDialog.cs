/*
 * Runs one card-terminal operation behind a borderless, topmost modal window and shows its
 * progress. Run builds the dialog, and the constructor picks a title from the payment type and
 * starts the operation through TelsaRel.provider, with the dialog as the listener. Listener
 * callbacks turn group and code pairs into Portuguese text with getStatusMessage and post that
 * text to the status label through UpdateStatus. onComplete stores the result and closes the
 * window, and Run turns the dialog result, the message and the result into an OperationResponse.
 * The static dialog field lets Cancel reach the running operation, and two clicks on the cancel
 * button start a forced close after five seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.ped.events;
using lorderio.mpos.framework.status;

namespace TellaTia
{
    public class MPOSDialog : Form, PaymentListener
    {
        /// <summary>
        /// Selects the code table getStatusMessage reads; INFO mixes the negative codes -1 to -4
        /// that this class passes itself with InfoEvent type values 0 to 3.
        /// </summary>
        public enum GROUP
        {
            CONNECTION,
            DEVICE,
            INFO,
            ERROR,
            PAYMENT
        }

        private PaymentInfo myPaymentInfo;
        /// <summary>
        /// Set by each Run and not reset afterwards, so Cancel acts on whichever dialog Run created
        /// last.
        /// </summary>
        private static MPOSDialog dialog;
        /// <summary>
        /// Message that Run returns on failure; onComplete or the forced cancel sets it, otherwise
        /// it stays empty.
        /// </summary>
        private string StatusMessage { get; set; } = "";
        private PaymentResult OperationResult { get; set; }
        /// <summary>
        /// Counts cancel clicks; the second click starts the forced close in btCancel_Click.
        /// </summary>
        private int CancelCount = 0;

        private IContainer components = null;
        private Label lbStatus;
        private Button btCancel;
        private Label lbWindowTitle;

        public MPOSDialog()
        {
            InitializeComponent();
            this.TopMost = true;
            this.ShowInTaskbar = false; // Remove do Alt-Tab
            this.Opacity = 1;
            CenterToScreen();
            // Replaces the bounds set by CenterToScreen, so the form covers the whole configured
            // monitor; an index outside AllScreens throws here, and Run's catch returns that as an
            // error.
            this.Bounds = System.Windows.Forms.Screen.AllScreens[TelsaRel.config.monitor].Bounds;
        }
        public MPOSDialog(PaymentInfo paymentInfo) : this()
        {
            this.myPaymentInfo = paymentInfo;

            // Kept for any payment type the switch does not name.
            string title = "PAGAMENTO";
            switch (paymentInfo.type)
            {
                case PaymentType.Authorisation:
                    title = "PAGAMENTO EM CARTÃO";
                    break;
                case PaymentType.Merchant:
                    title = "FECHO DE PERIODO";
                    break;
                case PaymentType.Refund:
                    title = "DEVOLUÇÃO";
                    break;
            }
            lbWindowTitle.Text = title;
            // The operation starts before ShowDialog creates the window handle, so UpdateStatus
            // drops early status updates, and a completion that arrives this early is finished in
            // OnShown.
            TelsaRel.provider.process(this, this.myPaymentInfo);
        }

        /// <summary>
        /// Blocks in ShowDialog until the operation ends; an exception from the constructor or
        /// ShowDialog becomes an error response carrying the exception message.
        /// </summary>
        public static OperationResponse Run(lorderio.mpos.framework.payments.data.PaymentInfo paymentInfo)
        {
            OperationResponse res = new OperationResponse();
            try
            {
                dialog = new MPOSDialog(paymentInfo);
                // OK is set only by onComplete on PaymentStatus.Success or Success_PedChanged; the
                // forced cancel and every other status return Cancel.
                if (dialog.ShowDialog() == DialogResult.OK)
                    res.SetSuccess();
                else
                    res.SetError(dialog.StatusMessage);

                // Stays null when the forced cancel closed the window before onComplete ran.
                if (dialog.OperationResult != null)
                    res.PaymentResult = dialog.OperationResult;
            }
            catch (Exception ex)
            {
                res.SetError(ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Cancela a operação em curso
        /// </summary>
        public static void Cancel()
        {
            // Only asks the provider to cancel; the window closes when onComplete or the forced
            // cancel runs.
            if (dialog != null)
            {
                dialog.Focus();
                dialog.BringToFront();
                TelsaRel.provider.cancel();
            }
        }

        #region PaymentListener methodes
        public void OnAllReversals(List<ReversalInfo> reversalInfo)
        {
            log("OnAllReversals");
        }

        public void OnAuthorisationProcessing()
        {
            log("OnAuthorisationProcessing");
            UpdateStatus(GROUP.INFO, -1);
        }

        public void OnBatteryStatusChange(BatteryEvent status)
        {
            log("OnBatteryStatusChange");
        }

        public void OnCardStatusChange(CardEvent status)
        {
            log("OnCardStatusChange");
            // A present card that reports both chip and magnetic stripe posts two updates in
            // order, so the label ends on "CARTAO MAGNETICO".
            if (status.present)
            {
                if (status.chip)
                    UpdateStatus(GROUP.INFO, -2);

                if (status.magStripe) 
                    UpdateStatus(GROUP.INFO, -3);
            }
            else
                UpdateStatus(GROUP.INFO, -4);
        }

        /**
         * Called when a Payment action completes.
         *
         * @param result
         */
        public void onComplete(PaymentResult result)
        {
            log("onComplete");
            this.OperationResult = result;
            // Set for every status, success included; Run reads it only when the dialog result is
            // not OK.
            StatusMessage = getStatusMessage(GROUP.PAYMENT, (int)result.status, "Estado desconhecido");
            // Plain Success does not reach the label, while Success_PedChanged and every failure
            // do.
            if (result.status != PaymentStatus.Success)
                UpdateStatus(GROUP.PAYMENT, (int)result.status);

            var dr = ResultFor(result);
            // The result and the close are posted to the UI thread, since the terminal can call back
            // from other threads (set here, the result would end ShowDialog and destroy the handle
            // before BeginInvoke). Before the handle exists, OnShown closes the dialog instead.
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => { this.DialogResult = dr; this.Close(); }));
        }

        /// <summary>
        /// Maps a terminal result to the dialog result: OK only for Success or Success_PedChanged,
        /// Cancel for all others.
        /// </summary>
        private static DialogResult ResultFor(PaymentResult result)
        {
            return result.status == PaymentStatus.Success || result.status == PaymentStatus.Success_PedChanged
                ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// Covers a completion that arrived before the handle existed; setting DialogResult on the
        /// shown modal form ends ShowDialog.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this.OperationResult != null)
                this.DialogResult = ResultFor(this.OperationResult);
        }

        public void OnDeleteReversalComplete(int resultStatus)
        {
            log("OnDeleteReversalComplete");
        }

        /**
         * Called when a Device detection error occurs in the mPOS library.
         */
        public void onDeviceDetectionError(DeviceDiscoveryStatus status)
        {
            log("onDeviceDetectionError");
            UpdateStatus(GROUP.ERROR, (int)status);
        }

        /**
         * Called to allow the client select a device among available devices.
         */
        public async Task<int> onDeviceSelection(IList<string> deviceNames)
        {
            log("onDeviceSelection");

            // Always answers -1 and never shows deviceNames to the user.
            return await Task.Run<int>(() => { return -1; });
        }

        public void OnDeviceStatusChange(DeviceEvent status)
        {
            log("OnDeviceStatusChange");
            // The DEVICE table holds single-bit keys only, so a status that combines flags, such
            // as 0x3, falls back to "------".
            UpdateStatus(GROUP.DEVICE, status.status);
        }

        public void OnInfo(InfoEvent status)
        {
            log("OnInfo");
            UpdateStatus(GROUP.INFO, (int)status.type);
        }

        public void OnKeyStatusChange(KeyEvent status)
        {
            log("OnKeyStatusChange");
        }

        public void OnQRCodeInfo(QRCodeInfoEvent info)
        {
            log("OnQRCodeInfo");
        }

        public void OnStartDeviceConnectionStateChanged(ConnectionStatus status)
        {
            log("OnStartDeviceConnectionStateChanged");
            UpdateStatus(GROUP.CONNECTION, (int)status);
        }

        #endregion PaymentListener methodes

        /// <summary>
        /// Looks up the group, then the code, and returns def when the code has no entry; ERROR
        /// ignores the code. For example, (CONNECTION, 2) gives "LIGADO" and (DEVICE, 0x3) gives
        /// def.
        /// </summary>
        public string getStatusMessage(GROUP group, int statusCode, string def)
        {
            string eventMessage = def;
            switch (group)
            {
                case GROUP.CONNECTION:
                    switch (statusCode)
                    {
                        case 0: eventMessage = "NÃO LIGADO"; break;
                        case 1: eventMessage = "A LIGAR"; break;
                        case 2: eventMessage = "LIGADO"; break;
                    }
                    break;
                case GROUP.DEVICE:
                    switch (statusCode)
                    {
                        case 0x1: eventMessage = "LIGADO"; break;
                        case 0x2: eventMessage = "INTRODUZA PIN"; break;
                        case 0x4: eventMessage = "ESCOLHA APP EMV"; break;
                        case 0x8: eventMessage = "DESLIGAR"; break;
                        case 0x10: eventMessage = "REINICIAR"; break;
                        case 0x20: eventMessage = "REINICIAR"; break;
                        case 0x40: eventMessage = "VER TELEFONE"; break;
                        case 0x80: eventMessage = "SUCCESSO"; break;
                        case 0x100: eventMessage = "ERRO"; break;
                        case 0x200: eventMessage = "ERRO PROTOCOLO"; break;
                    }
                    break;
                case GROUP.INFO:
                    switch (statusCode)
                    {
                        // These negative codes come only from this class's own calls in
                        // OnAuthorisationProcessing and OnCardStatusChange.
                        case -1: eventMessage = "EM AUTORIZACÃO"; break;
                        case -2: eventMessage = "CARTAO CHIP"; break;
                        case -3: eventMessage = "CARTAO MAGNETICO"; break;
                        case -4: eventMessage = "RETIRE CARTAO"; break;
                        case 0: eventMessage = "ESPERA CARTÃO"; break;
                        case 1: eventMessage = "CARTÃO REMOVIDO"; break;
                        case 2: eventMessage = "AGUARDE CONTACTLESS"; break;
                        case 3: eventMessage = "ACTUALIZAR PED"; break;
                    }
                    break;
                case GROUP.PAYMENT:
                    switch (statusCode)
                    {
                        // Matched on the enum's integer values, the same cast onComplete applies
                        // to result.status before it passes the code in.
                        case (int)PaymentStatus.ConfigurationError:
                            eventMessage = "ERRO DE CONFIGURAÇÃO";
                            break;
                        case (int)PaymentStatus.ErrorInterface:
                            eventMessage = "ERRO DE INTERFACE";
                            break;
                        case (int)PaymentStatus.UnknownDevice:
                            eventMessage = "DISPOSITIVO DESCONHECIDO";
                            break;
                        case (int)PaymentStatus.Device:
                            eventMessage = "ERRO DE DISPOSITIVO";
                            break;
                        case (int)PaymentStatus.Success:
                            eventMessage = "SUCCESSO";
                            break;
                        case (int)PaymentStatus.Refused:
                            eventMessage = "RECUSADO";
                            break;
                        case (int)PaymentStatus.Communication:
                            eventMessage = "ERRO DE COMUNICAÇÕES";
                            break;
                        case (int)PaymentStatus.UserCancel:
                            eventMessage = "CANCELADO PELO UTILIZADOR";
                            break;
                        case (int)PaymentStatus.Timeout:
                            eventMessage = "TEMPO EXCEDIDO";
                            break;
                        case (int)PaymentStatus.Credentials:
                            eventMessage = "CREDENCIAIS EM FALTA";
                            break;
                        case (int)PaymentStatus.DeviceChange:
                            eventMessage = "ACTUALIZAR PED";
                            break;
                        case (int)PaymentStatus.InvalidDevice:
                            eventMessage = "PED PIN PERDIDO";
                            break;
                        case (int)PaymentStatus.Off:
                            eventMessage = "ECRÃ DESLIGADO";
                            break;
                        case (int)PaymentStatus.Casting:
                            eventMessage = "ERRO DE CASTING";
                            break;
                        case (int)PaymentStatus.Success_PedChanged:
                            eventMessage = "PED ACTUALIZADO";
                            break;
                    }
                    break;              
                case GROUP.ERROR:
                    // Every code, such as any DeviceDiscoveryStatus value from
                    // onDeviceDetectionError, gives the same text.
                    eventMessage = "ERRO";
                    break;
            }
            return eventMessage;
        }

        public void UpdateStatus(GROUP eventGroup, int statuscode)
        {
            // Updates sent before the label has a handle are dropped, not queued; BeginInvoke lets
            // the callbacks run on any thread while the label changes on the UI thread.
            if (lbStatus != null && lbStatus.IsHandleCreated)
            {
                var msg = getStatusMessage(eventGroup, statuscode, "------").ToUpper();
                lbStatus.BeginInvoke((Action)(() => { this.lbStatus.Text = msg; }));
            }
        }

        public void log(string msg)
        {
            TelsaRel.log(msg);
        }

        /// <summary>
        /// Every click asks the provider to cancel; the second click also hides the button, so
        /// later clicks are not possible.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            TelsaRel.provider.cancel();
            this.CancelCount++;
            if (this.CancelCount == 2)
            {
                btCancel.Visible = false;
                lbStatus.Text = "A CANCELAR...";

                // After 5000 ms the continuation runs on a pool thread; if onComplete has not set
                // a result by then, it cancels once more, sets the message "CANCELADO" and closes
                // the window on the UI thread, so Run returns an error with that text.
                Task.Delay(5000).ContinueWith(t =>
                {
                    if (DialogResult == DialogResult.None)
                    {
                        TelsaRel.provider.cancel();
                        this.StatusMessage = "CANCELADO";
                        DialogResult = DialogResult.Cancel;
                        this.BeginInvoke((Action)(() => { this.Close(); }));
                    }
                });
            }
        }

        /// <summary>
        /// components is never assigned in this class, so in practice only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the black layout: the title is docked to the top, and the status label and button
        /// have no anchor, so they stay in place relative to the form's centre when the constructor
        /// resizes the form to the monitor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbStatus = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.lbWindowTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbStatus
            // 
            this.lbStatus.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lbStatus.Font = new System.Drawing.Font("Consolas", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStatus.ForeColor = System.Drawing.Color.Yellow;
            this.lbStatus.Location = new System.Drawing.Point(12, 184);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Padding = new System.Windows.Forms.Padding(5);
            this.lbStatus.Size = new System.Drawing.Size(993, 94);
            this.lbStatus.TabIndex = 6;
            this.lbStatus.Text = "A INICIALIZAR";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btCancel.BackColor = System.Drawing.Color.DarkRed;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Font = new System.Drawing.Font("Consolas", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.Location = new System.Drawing.Point(359, 347);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(302, 94);
            this.btCancel.TabIndex = 7;
            this.btCancel.Text = "CANCELAR";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lbWindowTitle
            // 
            this.lbWindowTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbWindowTitle.Font = new System.Drawing.Font("Consolas", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWindowTitle.ForeColor = System.Drawing.Color.White;
            this.lbWindowTitle.Location = new System.Drawing.Point(0, 0);
            this.lbWindowTitle.Name = "lbWindowTitle";
            this.lbWindowTitle.Padding = new System.Windows.Forms.Padding(5);
            this.lbWindowTitle.Size = new System.Drawing.Size(1017, 184);
            this.lbWindowTitle.TabIndex = 8;
            this.lbWindowTitle.Text = "PAGAMENTO";
            this.lbWindowTitle.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // MPOSDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1017, 489);
            this.ControlBox = false;
            this.Controls.Add(this.lbWindowTitle);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.lbStatus);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MPOSDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "mPOS";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}

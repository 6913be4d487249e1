/*
 * Edits the Paymentsense settings of one posto. Loading fills four text boxes from the
 * configuration the settings service returns for the request's posto. Confirmar writes each value
 * back under a fixed key, one service call per value. The request and service given to the
 * constructor are kept in fields and shared by both handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    public class FrmPaymentsense : Form
    {
        private IZSSettingsService _service;
        private SettingsRequest _request;

        private IContainer components = null;
        private Panel pnlButtons;
        private Button btOK;
        private Button btCancel;
        private Label lblPosto;
        private Label label5;
        private GroupBox groupBox4;
        private ComboBox cbTerminals;
        private Label label1;
        private TextBox txtInstallerId;
        private Label label9;
        private TextBox txtPOSIdentifier;
        private Label label8;
        private TextBox txtAPIKey;
        private Label label7;
        private TextBox txtAPIAddress;
        private Label label6;

        public FrmPaymentsense(IZSSettingsService service, SettingsRequest request)
        {
            InitializeComponent();

            _service = service;
            _request = request;
        }

        /// <summary>
        /// Fills the boxes before the window is first displayed. The terminal combo box is not set
        /// here.
        /// </summary>
        private void FrmPaymentsense_Load(object sender, EventArgs e)
        {
            lblPosto.Text = _request.Posto.ToString();

            var config = _service.LoadConfigPaymentsense(_request.Posto);
            txtAPIAddress.Text = config.APIAdress;
            txtAPIKey.Text = config.APIKey;
            txtInstallerId.Text = config.InstallerId;
            txtPOSIdentifier.Text = config.POSIdentifier;
        }

        /// <summary>
        /// Keeps the window on top and focused once it is shown.
        /// </summary>
        private void FrmPaymentsense_Shown(object sender, EventArgs e)
        {
            TopMost = true;
            Show();
            Activate();
        }

        /// <summary>
        /// The four text values are passed on every confirm, empty text included. The OK button's
        /// DialogResult closes a modal form as OK after this handler runs.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            _service.UpdateOrInsertConfig(_request.Posto, "PAYMENTSENSE HOST", txtAPIAddress.Text);
            _service.UpdateOrInsertConfig(_request.Posto, "PAYMENTSENSE API KEY", txtAPIKey.Text);
            _service.UpdateOrInsertConfig(_request.Posto, "PAYMENTSENSE INSTALLER ID", txtInstallerId.Text);
            _service.UpdateOrInsertConfig(_request.Posto, "PAYMENTSENSE POS ID", txtPOSIdentifier.Text);
            // The terminal key is written only when the combo box has a selected value. With no
            // selection, no terminal call is made.
            if (cbTerminals.SelectedValue != null)
                _service.UpdateOrInsertConfig(_request.Posto, "PAYMENTSENSE TERMINAL", cbTerminals.SelectedValue.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmPaymentsense));
            this.pnlButtons = new Panel();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.lblPosto = new Label();
            this.label5 = new Label();
            this.groupBox4 = new GroupBox();
            this.cbTerminals = new ComboBox();
            this.label1 = new Label();
            this.txtInstallerId = new TextBox();
            this.label9 = new Label();
            this.txtPOSIdentifier = new TextBox();
            this.label8 = new Label();
            this.txtAPIKey = new TextBox();
            this.label7 = new Label();
            this.txtAPIAddress = new TextBox();
            this.label6 = new Label();
            this.pnlButtons.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = Color.Silver;
            this.pnlButtons.BorderStyle = BorderStyle.FixedSingle;
            this.pnlButtons.Controls.Add(this.btOK);
            this.pnlButtons.Controls.Add(this.btCancel);
            this.pnlButtons.Controls.Add(this.lblPosto);
            this.pnlButtons.Controls.Add(this.label5);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 237);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new Padding(7);
            this.pnlButtons.Size = new Size(582, 68);
            this.pnlButtons.TabIndex = 6;
            // 
            // btOK
            // 
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Dock = DockStyle.Right;
            this.btOK.Image = (Image)resources.GetObject("btOK.Image");
            this.btOK.ImageAlign = ContentAlignment.MiddleLeft;
            this.btOK.ImeMode = ImeMode.NoControl;
            this.btOK.Location = new Point(353, 7);
            this.btOK.Margin = new Padding(4);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(110, 52);
            this.btOK.TabIndex = 8;
            this.btOK.Text = "Confirmar";
            this.btOK.TextAlign = ContentAlignment.MiddleRight;
            this.btOK.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Dock = DockStyle.Right;
            this.btCancel.Image = (Image)resources.GetObject("btCancel.Image");
            this.btCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btCancel.ImeMode = ImeMode.NoControl;
            this.btCancel.Location = new Point(463, 7);
            this.btCancel.Margin = new Padding(4);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(110, 52);
            this.btCancel.TabIndex = 7;
            this.btCancel.Text = " Cancelar";
            this.btCancel.TextAlign = ContentAlignment.MiddleRight;
            this.btCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // lblPosto
            // 
            this.lblPosto.AutoSize = true;
            this.lblPosto.Font = new Font("Tahoma", 13.8F);
            this.lblPosto.Location = new Point(129, 23);
            this.lblPosto.Name = "lblPosto";
            this.lblPosto.Size = new Size(51, 28);
            this.lblPosto.TabIndex = 4;
            this.lblPosto.Text = "100";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Tahoma", 13.8F);
            this.label5.Location = new Point(40, 23);
            this.label5.Name = "label5";
            this.label5.Size = new Size(83, 28);
            this.label5.TabIndex = 3;
            this.label5.Text = "POSTO";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.cbTerminals);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.txtInstallerId);
            this.groupBox4.Controls.Add(this.label9);
            this.groupBox4.Controls.Add(this.txtPOSIdentifier);
            this.groupBox4.Controls.Add(this.label8);
            this.groupBox4.Controls.Add(this.txtAPIKey);
            this.groupBox4.Controls.Add(this.label7);
            this.groupBox4.Controls.Add(this.txtAPIAddress);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Location = new Point(12, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(558, 207);
            this.groupBox4.TabIndex = 28;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Definições";
            // 
            // cbTerminals
            // 
            this.cbTerminals.FormattingEnabled = true;
            this.cbTerminals.Location = new Point(151, 162);
            this.cbTerminals.Name = "cbTerminals";
            this.cbTerminals.Size = new Size(331, 28);
            this.cbTerminals.TabIndex = 31;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Tahoma", 9F);
            this.label1.Location = new Point(35, 166);
            this.label1.Name = "label1";
            this.label1.Size = new Size(110, 18);
            this.label1.TabIndex = 30;
            this.label1.Text = "Terminal a usar";
            // 
            // txtInstallerId
            // 
            this.txtInstallerId.Location = new Point(151, 127);
            this.txtInstallerId.Name = "txtInstallerId";
            this.txtInstallerId.Size = new Size(331, 27);
            this.txtInstallerId.TabIndex = 29;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new Font("Tahoma", 9F);
            this.label9.Location = new Point(27, 130);
            this.label9.Name = "label9";
            this.label9.Size = new Size(118, 18);
            this.label9.TabIndex = 28;
            this.label9.Text = "Id. do Instalador";
            // 
            // txtPOSIdentifier
            // 
            this.txtPOSIdentifier.Location = new Point(151, 95);
            this.txtPOSIdentifier.Name = "txtPOSIdentifier";
            this.txtPOSIdentifier.Size = new Size(331, 27);
            this.txtPOSIdentifier.TabIndex = 27;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Tahoma", 9F);
            this.label8.Location = new Point(56, 98);
            this.label8.Name = "label8";
            this.label8.Size = new Size(89, 18);
            this.label8.TabIndex = 26;
            this.label8.Text = "Id. do Posto";
            // 
            // txtAPIKey
            // 
            this.txtAPIKey.Location = new Point(151, 63);
            this.txtAPIKey.Name = "txtAPIKey";
            this.txtAPIKey.Size = new Size(331, 27);
            this.txtAPIKey.TabIndex = 25;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Tahoma", 9F);
            this.label7.Location = new Point(47, 66);
            this.label7.Name = "label7";
            this.label7.Size = new Size(98, 18);
            this.label7.TabIndex = 24;
            this.label7.Text = "Chave da API";
            // 
            // txtAPIAddress
            // 
            this.txtAPIAddress.Location = new Point(151, 31);
            this.txtAPIAddress.Name = "txtAPIAddress";
            this.txtAPIAddress.Size = new Size(331, 27);
            this.txtAPIAddress.TabIndex = 23;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new Font("Tahoma", 9F);
            this.label6.Location = new Point(28, 34);
            this.label6.Name = "label6";
            this.label6.Size = new Size(117, 18);
            this.label6.TabIndex = 22;
            this.label6.Text = "Endereço da API";
            // 
            // FrmPaymentsense
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(582, 305);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FrmPaymentsense";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Paymentsense";
            this.Load += new EventHandler(this.FrmPaymentsense_Load);
            this.Shown += new EventHandler(this.FrmPaymentsense_Shown);
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

/*
 * Edits the Paybyrd settings of one posto. On load, it reads the stored configuration through the
 * settings service and fills the two text boxes. On Confirmar, it writes both values back under
 * fixed keys for the same posto, using the request and service kept from the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    public class FrmPaybyrd : Form
    {
        private IZSSettingsService _service;
        private SettingsRequest _request;

        private IContainer components = null;
        private Panel pnlButtons;
        private Button btOK;
        private Button btCancel;
        private Label lblPosto;
        private Label label5;
        private GroupBox groupBox3;
        private Label label10;
        private TextBox txtDeviceSerialNumber;
        private Label label12;
        private TextBox txtApiKey;

        public FrmPaybyrd(IZSSettingsService service, SettingsRequest request)
        {
            InitializeComponent();

            _service = service;
            _request = request;
        }

        /// <summary>
        /// Runs before the window is first displayed, so the boxes already hold the stored values
        /// when it appears. The posto number from the request is shown in the bottom panel.
        /// </summary>
        private void FrmPaybyrd_Load(object sender, EventArgs e)
        {
            lblPosto.Text = _request.Posto.ToString();

            var config = _service.LoadConfigPaybyrd(_request.Posto);
            txtApiKey.Text = config.ApiKey;
            txtDeviceSerialNumber.Text = config.DeviceSerialNumber;
        }

        /// <summary>
        /// Once the window is visible, this puts it above other windows and gives it focus.
        /// </summary>
        private void FrmPaybyrd_Shown(object sender, EventArgs e)
        {
            TopMost = true;
            Show();
            Activate();
        }

        /// <summary>
        /// Each value is written under its own key on every confirm, even if unchanged. Cancelar
        /// has no Click handler, so closing with it saves nothing.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            _service.UpdateOrInsertConfig(_request.Posto, "PAYBYRD APIKEY", txtApiKey.Text);
            _service.UpdateOrInsertConfig(_request.Posto, "PAYBYRD SERIAL NUMBER", txtDeviceSerialNumber.Text);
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmPaybyrd));
            this.pnlButtons = new Panel();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.lblPosto = new Label();
            this.label5 = new Label();
            this.groupBox3 = new GroupBox();
            this.label10 = new Label();
            this.txtDeviceSerialNumber = new TextBox();
            this.label12 = new Label();
            this.txtApiKey = new TextBox();
            this.pnlButtons.SuspendLayout();
            this.groupBox3.SuspendLayout();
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
            this.pnlButtons.Location = new Point(0, 149);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Padding = new Padding(7);
            this.pnlButtons.Size = new Size(545, 68);
            this.pnlButtons.TabIndex = 7;
            // 
            // btOK
            // 
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Dock = DockStyle.Right;
            this.btOK.Image = (Image)resources.GetObject("btOK.Image");
            this.btOK.ImageAlign = ContentAlignment.MiddleLeft;
            this.btOK.ImeMode = ImeMode.NoControl;
            this.btOK.Location = new Point(316, 7);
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
            this.btCancel.Location = new Point(426, 7);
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
            this.lblPosto.Location = new Point(99, 16);
            this.lblPosto.Name = "lblPosto";
            this.lblPosto.Size = new Size(51, 28);
            this.lblPosto.TabIndex = 4;
            this.lblPosto.Text = "100";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Tahoma", 13.8F);
            this.label5.Location = new Point(10, 16);
            this.label5.Name = "label5";
            this.label5.Size = new Size(83, 28);
            this.label5.TabIndex = 3;
            this.label5.Text = "POSTO";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label10);
            this.groupBox3.Controls.Add(this.txtDeviceSerialNumber);
            this.groupBox3.Controls.Add(this.label12);
            this.groupBox3.Controls.Add(this.txtApiKey);
            this.groupBox3.Location = new Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(519, 101);
            this.groupBox3.TabIndex = 26;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Definições";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new Font("Tahoma", 9F);
            this.label10.Location = new Point(14, 62);
            this.label10.Name = "label10";
            this.label10.Size = new Size(143, 18);
            this.label10.TabIndex = 24;
            this.label10.Text = "Nº de Série Terminal";
            // 
            // txtDeviceSerialNumber
            // 
            this.txtDeviceSerialNumber.Location = new Point(163, 59);
            this.txtDeviceSerialNumber.Name = "txtDeviceSerialNumber";
            this.txtDeviceSerialNumber.Size = new Size(331, 27);
            this.txtDeviceSerialNumber.TabIndex = 23;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Tahoma", 9F);
            this.label12.Location = new Point(59, 30);
            this.label12.Name = "label12";
            this.label12.Size = new Size(98, 18);
            this.label12.TabIndex = 22;
            this.label12.Text = "Chave da API";
            // 
            // txtApiKey
            // 
            this.txtApiKey.Location = new Point(163, 27);
            this.txtApiKey.Name = "txtApiKey";
            this.txtApiKey.Size = new Size(331, 27);
            this.txtApiKey.TabIndex = 21;
            // 
            // FrmPaybyrd
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(545, 217);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FrmPaybyrd";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Paybyrd";
            this.Load += new EventHandler(this.FrmPaybyrd_Load);
            this.Shown += new EventHandler(this.FrmPaybyrd_Shown);
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

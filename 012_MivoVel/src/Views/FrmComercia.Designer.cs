namespace MivoVel.Views
{
    partial class FrmComercia
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lblPosto;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtDeviceIP;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmComercia));
            pnlButtons = new System.Windows.Forms.Panel();
            btOK = new System.Windows.Forms.Button();
            btCancel = new System.Windows.Forms.Button();
            lblPosto = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            groupBox7 = new System.Windows.Forms.GroupBox();
            label15 = new System.Windows.Forms.Label();
            txtDeviceIP = new System.Windows.Forms.TextBox();
            pnlButtons.SuspendLayout();
            groupBox7.SuspendLayout();
            SuspendLayout();
            // 
            // pnlButtons
            // 
            pnlButtons.BackColor = System.Drawing.Color.Silver;
            pnlButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlButtons.Controls.Add(btOK);
            pnlButtons.Controls.Add(btCancel);
            pnlButtons.Controls.Add(lblPosto);
            pnlButtons.Controls.Add(label5);
            pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnlButtons.Location = new System.Drawing.Point(0, 116);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Padding = new System.Windows.Forms.Padding(7);
            pnlButtons.Size = new System.Drawing.Size(475, 68);
            pnlButtons.TabIndex = 8;
            // 
            // btOK
            // 
            btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btOK.Dock = System.Windows.Forms.DockStyle.Right;
            btOK.Image = (System.Drawing.Image)resources.GetObject("btOK.Image");
            btOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            btOK.Location = new System.Drawing.Point(246, 7);
            btOK.Margin = new System.Windows.Forms.Padding(4);
            btOK.Name = "btOK";
            btOK.Size = new System.Drawing.Size(110, 52);
            btOK.TabIndex = 8;
            btOK.Text = "Confirmar";
            btOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            btOK.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btOK.UseVisualStyleBackColor = true;
            btOK.Click += new System.EventHandler(btOK_Click);
            // 
            // btCancel
            // 
            btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btCancel.Dock = System.Windows.Forms.DockStyle.Right;
            btCancel.Image = (System.Drawing.Image)resources.GetObject("btCancel.Image");
            btCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            btCancel.Location = new System.Drawing.Point(356, 7);
            btCancel.Margin = new System.Windows.Forms.Padding(4);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(110, 52);
            btCancel.TabIndex = 7;
            btCancel.Text = " Cancelar";
            btCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            btCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btCancel.UseVisualStyleBackColor = true;
            // 
            // lblPosto
            // 
            lblPosto.AutoSize = true;
            lblPosto.Font = new System.Drawing.Font("Tahoma", 13.8f);
            lblPosto.Location = new System.Drawing.Point(99, 16);
            lblPosto.Name = "lblPosto";
            lblPosto.Size = new System.Drawing.Size(51, 28);
            lblPosto.TabIndex = 4;
            lblPosto.Text = "100";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new System.Drawing.Font("Tahoma", 13.8f);
            label5.Location = new System.Drawing.Point(10, 16);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(83, 28);
            label5.TabIndex = 3;
            label5.Text = "POSTO";
            // 
            // groupBox7
            // 
            groupBox7.Controls.Add(label15);
            groupBox7.Controls.Add(txtDeviceIP);
            groupBox7.Location = new System.Drawing.Point(12, 12);
            groupBox7.Name = "groupBox7";
            groupBox7.Size = new System.Drawing.Size(453, 91);
            groupBox7.TabIndex = 26;
            groupBox7.TabStop = false;
            groupBox7.Text = "Dispositivo";
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Font = new System.Drawing.Font("Tahoma", 9f);
            label15.Location = new System.Drawing.Point(28, 46);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(68, 18);
            label15.TabIndex = 18;
            label15.Text = "Endereço";
            // 
            // txtDeviceIP
            // 
            txtDeviceIP.Location = new System.Drawing.Point(102, 43);
            txtDeviceIP.Name = "txtDeviceIP";
            txtDeviceIP.Size = new System.Drawing.Size(331, 27);
            txtDeviceIP.TabIndex = 17;
            // 
            // FrmComercia
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8f, 20f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(475, 184);
            Controls.Add(groupBox7);
            Controls.Add(pnlButtons);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "FrmComercia";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Comercia Global Payments";
            Load += new System.EventHandler(FrmComercia_Load);
            Shown += new System.EventHandler(FrmComercia_Shown);
            pnlButtons.ResumeLayout(false);
            pnlButtons.PerformLayout();
            groupBox7.ResumeLayout(false);
            groupBox7.PerformLayout();
            ResumeLayout(false);
        }
    }
}

namespace PrideVia.Forms {
    partial class CashInForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CashInForm));
            label2 = new System.Windows.Forms.Label();
            lbDeposited = new System.Windows.Forms.Label();
            btCancel = new System.Windows.Forms.Button();
            lbStatus = new System.Windows.Forms.Label();
            btEndReplenishment = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label2
            // 
            label2.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(label2, "label2");
            label2.ForeColor = System.Drawing.SystemColors.ControlText;
            label2.Name = "label2";
            // 
            // lbDeposited
            // 
            lbDeposited.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            lbDeposited.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbDeposited, "lbDeposited");
            lbDeposited.ForeColor = System.Drawing.SystemColors.ControlText;
            lbDeposited.Name = "lbDeposited";
            // 
            // btCancel
            // 
            resources.ApplyResources(btCancel, "btCancel");
            btCancel.Name = "btCancel";
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += btCancel_Click;
            // 
            // lbStatus
            // 
            lbStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbStatus, "lbStatus");
            lbStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            lbStatus.Name = "lbStatus";
            // 
            // btEndReplenishment
            // 
            resources.ApplyResources(btEndReplenishment, "btEndReplenishment");
            btEndReplenishment.Name = "btEndReplenishment";
            btEndReplenishment.UseVisualStyleBackColor = true;
            btEndReplenishment.Click += btEndCashIn_Click;
            // 
            // CashInForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(btEndReplenishment);
            Controls.Add(lbStatus);
            Controls.Add(btCancel);
            Controls.Add(label2);
            Controls.Add(lbDeposited);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CashInForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            FormClosed += CashInForm_FormClosed;
            Load += CashInForm_Load;
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbDeposited;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Button btEndReplenishment;
    }
}

namespace PrideVia.Forms
{
    partial class ReplenishmentForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplenishmentForm));
            label2 = new System.Windows.Forms.Label();
            lbDeposited = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            lbDispensed = new System.Windows.Forms.Label();
            btCancel = new System.Windows.Forms.Button();
            lbStatus = new System.Windows.Forms.Label();
            btEndReplenishment = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.ForeColor = System.Drawing.SystemColors.ControlText;
            label2.Name = "label2";
            // 
            // lbDeposited
            // 
            lbDeposited.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbDeposited, "lbDeposited");
            lbDeposited.ForeColor = System.Drawing.SystemColors.ControlText;
            lbDeposited.Name = "lbDeposited";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.ForeColor = System.Drawing.SystemColors.ControlText;
            label4.Name = "label4";
            // 
            // lbDispensed
            // 
            lbDispensed.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbDispensed, "lbDispensed");
            lbDispensed.ForeColor = System.Drawing.SystemColors.ControlText;
            lbDispensed.Name = "lbDispensed";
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
            // ReplenishmentForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(btEndReplenishment);
            Controls.Add(lbStatus);
            Controls.Add(btCancel);
            Controls.Add(label4);
            Controls.Add(lbDispensed);
            Controls.Add(label2);
            Controls.Add(lbDeposited);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReplenishmentForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            Load += CashInForm_Load;
            ResumeLayout(false);
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbDeposited;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lbDispensed;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Button btEndReplenishment;
    }
}

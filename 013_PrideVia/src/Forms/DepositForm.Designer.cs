namespace PrideVia.Forms
{
    partial class DepositForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DepositForm));
            lbAmount = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            lbDeposited = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            lbDispensed = new System.Windows.Forms.Label();
            btCancel = new System.Windows.Forms.Button();
            btOK = new System.Windows.Forms.Button();
            lbStatus = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // lbAmount
            // 
            lbAmount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbAmount, "lbAmount");
            lbAmount.ForeColor = System.Drawing.SystemColors.ControlText;
            lbAmount.Name = "lbAmount";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = System.Drawing.SystemColors.ControlText;
            label1.Name = "label1";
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
            // btOK
            // 
            resources.ApplyResources(btOK, "btOK");
            btOK.Name = "btOK";
            btOK.UseVisualStyleBackColor = true;
            btOK.Click += btOK_Click;
            // 
            // lbStatus
            // 
            lbStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(lbStatus, "lbStatus");
            lbStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            lbStatus.Name = "lbStatus";
            // 
            // DepositForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(lbStatus);
            Controls.Add(btCancel);
            Controls.Add(btOK);
            Controls.Add(label4);
            Controls.Add(lbDispensed);
            Controls.Add(label2);
            Controls.Add(lbDeposited);
            Controls.Add(label1);
            Controls.Add(lbAmount);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DepositForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            Load += DepositForm_Load;
            ResumeLayout(false);
        }

        private System.Windows.Forms.Label lbAmount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbDeposited;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lbDispensed;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Label lbStatus;
    }
}

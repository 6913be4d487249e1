namespace PrideVia.Forms
{
    partial class ReplenishOriginSelector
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplenishOriginSelector));
            btCancel = new System.Windows.Forms.Button();
            btEntrance = new System.Windows.Forms.Button();
            btBothCassettes = new System.Windows.Forms.Button();
            btBillsCassette = new System.Windows.Forms.Button();
            btCoinsCassette = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // btCancel
            // 
            resources.ApplyResources(btCancel, "btCancel");
            btCancel.Name = "btCancel";
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += btCancel_Click;
            // 
            // btEntrance
            // 
            resources.ApplyResources(btEntrance, "btEntrance");
            btEntrance.Name = "btEntrance";
            btEntrance.UseVisualStyleBackColor = true;
            btEntrance.Click += btRBW_Click;
            // 
            // btBothCassettes
            // 
            resources.ApplyResources(btBothCassettes, "btBothCassettes");
            btBothCassettes.Name = "btBothCassettes";
            btBothCassettes.UseVisualStyleBackColor = true;
            btBothCassettes.Click += btRCW_Click;
            // 
            // btBillsCassette
            // 
            resources.ApplyResources(btBillsCassette, "btBillsCassette");
            btBillsCassette.Name = "btBillsCassette";
            btBillsCassette.UseVisualStyleBackColor = true;
            btBillsCassette.Click += btRBWUL_Click;
            // 
            // btCoinsCassette
            // 
            resources.ApplyResources(btCoinsCassette, "btCoinsCassette");
            btCoinsCassette.Name = "btCoinsCassette";
            btCoinsCassette.UseVisualStyleBackColor = true;
            btCoinsCassette.Click += button1_Click;
            // 
            // ReplenishOriginSelector
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(btCoinsCassette);
            Controls.Add(btBillsCassette);
            Controls.Add(btBothCassettes);
            Controls.Add(btEntrance);
            Controls.Add(btCancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReplenishOriginSelector";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ResumeLayout(false);
        }

        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btEntrance;
        private System.Windows.Forms.Button btBothCassettes;
        private System.Windows.Forms.Button btBillsCassette;
        private System.Windows.Forms.Button btCoinsCassette;
    }
}

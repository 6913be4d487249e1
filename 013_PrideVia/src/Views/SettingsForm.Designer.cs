namespace PrideVia.Views {
    partial class SettingsForm {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            btCancel = new System.Windows.Forms.Button();
            btOK = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            tbHost = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            cbProtocol = new System.Windows.Forms.ComboBox();
            ckFullscreen = new System.Windows.Forms.CheckBox();
            SuspendLayout();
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
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // tbHost
            // 
            resources.ApplyResources(tbHost, "tbHost");
            tbHost.Name = "tbHost";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // cbProtocol
            // 
            resources.ApplyResources(cbProtocol, "cbProtocol");
            cbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbProtocol.FormattingEnabled = true;
            cbProtocol.Items.AddRange(new object[] { resources.GetString("cbProtocol.Items"), resources.GetString("cbProtocol.Items1") });
            cbProtocol.Name = "cbProtocol";
            // 
            // ckFullscreen
            // 
            resources.ApplyResources(ckFullscreen, "ckFullscreen");
            ckFullscreen.Name = "ckFullscreen";
            ckFullscreen.UseVisualStyleBackColor = true;
            // 
            // SettingsForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(ckFullscreen);
            Controls.Add(cbProtocol);
            Controls.Add(label2);
            Controls.Add(tbHost);
            Controls.Add(label1);
            Controls.Add(btCancel);
            Controls.Add(btOK);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbProtocol;
        private System.Windows.Forms.CheckBox ckFullscreen;
    }
}

namespace ZSAveryBerkelSync.UI
{
    using System.Windows.Forms;

    public partial class FMain
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox memoLog;
        private System.Windows.Forms.Button btnConfig;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.GroupBox grpWinService;
        private System.Windows.Forms.Button btnStartService;
        private System.Windows.Forms.Button btnInstallService;
        private System.Windows.Forms.Button btnStopService;
        private System.Windows.Forms.Button btnUninstallService;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox cbNoTrayIcon;
        private System.Windows.Forms.Button btnClearLog;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            this.memoLog = new System.Windows.Forms.RichTextBox();
            this.btnConfig = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.grpWinService = new System.Windows.Forms.GroupBox();
            this.btnStopService = new System.Windows.Forms.Button();
            this.btnUninstallService = new System.Windows.Forms.Button();
            this.btnStartService = new System.Windows.Forms.Button();
            this.btnInstallService = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cbNoTrayIcon = new System.Windows.Forms.CheckBox();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.grpWinService.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // memoLog
            // 
            this.memoLog.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.memoLog.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.memoLog.ForeColor = System.Drawing.Color.LimeGreen;
            this.memoLog.Location = new System.Drawing.Point(10, 45);
            this.memoLog.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.memoLog.Name = "memoLog";
            this.memoLog.Size = new System.Drawing.Size(473, 164);
            this.memoLog.TabIndex = 0;
            this.memoLog.Text = "";
            // 
            // btnConfig
            // 
            this.btnConfig.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnConfig.Location = new System.Drawing.Point(10, 220);
            this.btnConfig.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(126, 32);
            this.btnConfig.TabIndex = 1;
            this.btnConfig.Text = "Configurações";
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new System.EventHandler(this.btnConfig_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(10, 8);
            this.btnStart.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(126, 32);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Iniciar";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(141, 8);
            this.btnStop.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(126, 32);
            this.btnStop.TabIndex = 3;
            this.btnStop.Text = "Parar";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // grpWinService
            // 
            this.grpWinService.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.grpWinService.BackColor = System.Drawing.Color.Transparent;
            this.grpWinService.Controls.Add(this.btnStopService);
            this.grpWinService.Controls.Add(this.btnUninstallService);
            this.grpWinService.Controls.Add(this.btnStartService);
            this.grpWinService.Controls.Add(this.btnInstallService);
            this.grpWinService.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.grpWinService.Location = new System.Drawing.Point(159, 220);
            this.grpWinService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.grpWinService.Name = "grpWinService";
            this.grpWinService.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.grpWinService.Size = new System.Drawing.Size(324, 93);
            this.grpWinService.TabIndex = 4;
            this.grpWinService.TabStop = false;
            this.grpWinService.Text = "Serviço Windows";
            // 
            // btnStopService
            // 
            this.btnStopService.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btnStopService.Image = global::ZSAveryBerkelSync.UI.Properties.Resources.admin_win;
            this.btnStopService.Location = new System.Drawing.Point(169, 56);
            this.btnStopService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStopService.Name = "btnStopService";
            this.btnStopService.Size = new System.Drawing.Size(150, 32);
            this.btnStopService.TabIndex = 5;
            this.btnStopService.Text = " Parar Serviço";
            this.btnStopService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnStopService.UseVisualStyleBackColor = true;
            this.btnStopService.Click += new System.EventHandler(this.btnStopService_Click);
            // 
            // btnUninstallService
            // 
            this.btnUninstallService.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btnUninstallService.Image = global::ZSAveryBerkelSync.UI.Properties.Resources.admin_win;
            this.btnUninstallService.Location = new System.Drawing.Point(5, 56);
            this.btnUninstallService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnUninstallService.Name = "btnUninstallService";
            this.btnUninstallService.Size = new System.Drawing.Size(151, 32);
            this.btnUninstallService.TabIndex = 4;
            this.btnUninstallService.Text = "Desinstalar Serviço";
            this.btnUninstallService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnUninstallService.UseVisualStyleBackColor = true;
            this.btnUninstallService.Click += new System.EventHandler(this.btnUninstallService_Click);
            // 
            // btnStartService
            // 
            this.btnStartService.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btnStartService.Image = global::ZSAveryBerkelSync.UI.Properties.Resources.admin_win;
            this.btnStartService.Location = new System.Drawing.Point(169, 20);
            this.btnStartService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStartService.Name = "btnStartService";
            this.btnStartService.Size = new System.Drawing.Size(150, 32);
            this.btnStartService.TabIndex = 3;
            this.btnStartService.Text = " Iniciar Serviço";
            this.btnStartService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnStartService.UseVisualStyleBackColor = true;
            this.btnStartService.Click += new System.EventHandler(this.btnStartService_Click);
            // 
            // btnInstallService
            // 
            this.btnInstallService.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btnInstallService.Image = global::ZSAveryBerkelSync.UI.Properties.Resources.admin_win;
            this.btnInstallService.Location = new System.Drawing.Point(5, 20);
            this.btnInstallService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnInstallService.Name = "btnInstallService";
            this.btnInstallService.Size = new System.Drawing.Size(151, 32);
            this.btnInstallService.TabIndex = 2;
            this.btnInstallService.Text = " Instalar Serviço";
            this.btnInstallService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInstallService.UseCompatibleTextRendering = true;
            this.btnInstallService.UseVisualStyleBackColor = true;
            this.btnInstallService.Click += new System.EventHandler(this.btnInstallService_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(11, 269);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(139, 36);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // cbNoTrayIcon
            // 
            this.cbNoTrayIcon.AutoSize = true;
            this.cbNoTrayIcon.Location = new System.Drawing.Point(368, 22);
            this.cbNoTrayIcon.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cbNoTrayIcon.Name = "cbNoTrayIcon";
            this.cbNoTrayIcon.Size = new System.Drawing.Size(101, 19);
            this.cbNoTrayIcon.TabIndex = 7;
            this.cbNoTrayIcon.Text = "Manter aberto";
            this.cbNoTrayIcon.UseVisualStyleBackColor = true;
            // 
            // btnClearLog
            // 
            this.btnClearLog.AllowDrop = true;
            this.btnClearLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClearLog.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnClearLog.Location = new System.Drawing.Point(416, 186);
            this.btnClearLog.Margin = new System.Windows.Forms.Padding(0);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(65, 21);
            this.btnClearLog.TabIndex = 8;
            this.btnClearLog.Text = "Limpar";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // FMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(493, 322);
            this.Controls.Add(this.btnClearLog);
            this.Controls.Add(this.cbNoTrayIcon);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.grpWinService);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnConfig);
            this.Controls.Add(this.memoLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "FMain";
            this.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Avery Berkel Sync";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.FMain_Resize);
            this.grpWinService.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}

namespace ZSAveryBerkelSync.UI
{
    partial class FConfig
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FConfig));
            btnFolder = new Button();
            label1 = new Label();
            edtFicheirosAveryBerkel = new TextBox();
            pnlButtons = new Panel();
            btnOk = new Button();
            btnExit = new Button();
            btnFolderXDL = new Button();
            label2 = new Label();
            edtXDL = new TextBox();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // btnFolder
            // 
            btnFolder.Location = new Point(286, 108);
            btnFolder.Name = "btnFolder";
            btnFolder.Size = new Size(42, 31);
            btnFolder.TabIndex = 6;
            btnFolder.Text = "...";
            btnFolder.UseVisualStyleBackColor = true;
            btnFolder.Click += btnFolder_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.BackColor = Color.Transparent;
            label1.ForeColor = SystemColors.ActiveCaptionText;
            label1.Location = new Point(29, 87);
            label1.Name = "label1";
            label1.Size = new Size(169, 20);
            label1.TabIndex = 5;
            label1.Text = "Ficheiros balança Avery Berkel";
            // 
            // edtFicheirosAveryBerkel
            // 
            edtFicheirosAveryBerkel.Location = new Point(29, 110);
            edtFicheirosAveryBerkel.Name = "edtFicheirosAveryBerkel";
            edtFicheirosAveryBerkel.Size = new Size(251, 27);
            edtFicheirosAveryBerkel.TabIndex = 4;
            // 
            // pnlButtons
            // 
            pnlButtons.BackColor = SystemColors.ActiveCaption;
            pnlButtons.Controls.Add(btnOk);
            pnlButtons.Controls.Add(btnExit);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Location = new Point(0, 148);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Padding = new Padding(8);
            pnlButtons.Size = new Size(352, 56);
            pnlButtons.TabIndex = 7;
            // 
            // btnOk
            // 
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Dock = DockStyle.Right;
            btnOk.Location = new Point(190, 8);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(77, 40);
            btnOk.TabIndex = 1;
            btnOk.Text = "Gravar";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            // 
            // btnExit
            // 
            btnExit.DialogResult = DialogResult.Cancel;
            btnExit.Dock = DockStyle.Right;
            btnExit.Location = new Point(267, 8);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(77, 40);
            btnExit.TabIndex = 0;
            btnExit.Text = "Sair";
            btnExit.UseVisualStyleBackColor = true;
            // 
            // btnFolderXDL
            // 
            btnFolderXDL.Location = new Point(286, 46);
            btnFolderXDL.Name = "btnFolderXDL";
            btnFolderXDL.Size = new Size(42, 31);
            btnFolderXDL.TabIndex = 10;
            btnFolderXDL.Text = "...";
            btnFolderXDL.UseVisualStyleBackColor = true;
            btnFolderXDL.Click += btnFolderXDL_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = Color.Transparent;
            label2.ForeColor = SystemColors.ActiveCaptionText;
            label2.Location = new Point(29, 25);
            label2.Name = "label2";
            label2.Size = new Size(92, 20);
            label2.TabIndex = 9;
            label2.Text = "Ficheiro XDL";
            // 
            // edtXDL
            // 
            edtXDL.Location = new Point(29, 48);
            edtXDL.Name = "edtXDL";
            edtXDL.Size = new Size(251, 27);
            edtXDL.TabIndex = 8;
            // 
            // FConfig
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            ClientSize = new Size(352, 204);
            Controls.Add(btnFolderXDL);
            Controls.Add(label2);
            Controls.Add(edtXDL);
            Controls.Add(pnlButtons);
            Controls.Add(btnFolder);
            Controls.Add(label1);
            Controls.Add(edtFicheirosAveryBerkel);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FConfig";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Configurações";
            Load += FConfig_Load;
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private Button btnFolder;
        private Label label1;
        private TextBox edtFicheirosAveryBerkel;
        private Panel pnlButtons;
        private Button btnOk;
        private Button btnExit;
        private Button btnFolderXDL;
        private Label label2;
        private TextBox edtXDL;
    }
}

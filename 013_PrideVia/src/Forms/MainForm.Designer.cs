using PrideVia.Properties;

namespace PrideVia.Forms
{
  partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.btResetMachine = new System.Windows.Forms.Button();
            this.btRestartFCC = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtStatusNotes = new System.Windows.Forms.TextBox();
            this.txtStatusCoins = new System.Windows.Forms.TextBox();
            this.lbRBW = new System.Windows.Forms.Label();
            this.lbRCW = new System.Windows.Forms.Label();
            this.txtStatusFCC = new System.Windows.Forms.TextBox();
            this.lbFCC = new System.Windows.Forms.Label();
            this.btShutdownFCC = new System.Windows.Forms.Button();
            this.grpInventory = new System.Windows.Forms.GroupBox();
            this.btDenomTotal = new System.Windows.Forms.Button();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.cbContent = new System.Windows.Forms.ComboBox();
            this.label19 = new System.Windows.Forms.Label();
            this.cbInventoryType = new System.Windows.Forms.ComboBox();
            this.btDenom50000 = new System.Windows.Forms.Button();
            this.label18 = new System.Windows.Forms.Label();
            this.btDenom20000 = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.btDenom10000 = new System.Windows.Forms.Button();
            this.label17 = new System.Windows.Forms.Label();
            this.btDenom5000 = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.btDenom2000 = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.btDenom1000 = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.btDenom500 = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.btDenom200 = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.btDenom100 = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.btDenom50 = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.btDenom20 = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.btDenom10 = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.btDenom5 = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.btDenom2 = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.btDenom1 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lbHost = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbUser = new System.Windows.Forms.ToolStripStatusLabel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btDepositar = new System.Windows.Forms.Button();
            this.btSaida = new System.Windows.Forms.Button();
            this.btExchange = new System.Windows.Forms.Button();
            this.btEntrada = new System.Windows.Forms.Button();
            this.btCollect = new System.Windows.Forms.Button();
            this.btUnlockUnit = new System.Windows.Forms.Button();
            this.btLockUnit = new System.Windows.Forms.Button();
            this.btSettings = new System.Windows.Forms.Button();
            this.btSair = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.grpInventory.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btResetMachine
            // 
            resources.ApplyResources(this.btResetMachine, "btResetMachine");
            this.btResetMachine.Name = "btResetMachine";
            this.btResetMachine.UseVisualStyleBackColor = false;
            this.btResetMachine.Click += new System.EventHandler(this.btResetMachine_Click);
            // 
            // btRestartFCC
            // 
            resources.ApplyResources(this.btRestartFCC, "btRestartFCC");
            this.btRestartFCC.Name = "btRestartFCC";
            this.btRestartFCC.UseVisualStyleBackColor = false;
            this.btRestartFCC.Click += new System.EventHandler(this.btRestartFCC_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.txtStatusNotes);
            this.groupBox1.Controls.Add(this.txtStatusCoins);
            this.groupBox1.Controls.Add(this.lbRBW);
            this.groupBox1.Controls.Add(this.lbRCW);
            this.groupBox1.Controls.Add(this.txtStatusFCC);
            this.groupBox1.Controls.Add(this.lbFCC);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // txtStatusNotes
            // 
            resources.ApplyResources(this.txtStatusNotes, "txtStatusNotes");
            this.txtStatusNotes.Name = "txtStatusNotes";
            this.txtStatusNotes.ReadOnly = true;
            // 
            // txtStatusCoins
            // 
            resources.ApplyResources(this.txtStatusCoins, "txtStatusCoins");
            this.txtStatusCoins.Name = "txtStatusCoins";
            this.txtStatusCoins.ReadOnly = true;
            // 
            // lbRBW
            // 
            resources.ApplyResources(this.lbRBW, "lbRBW");
            this.lbRBW.Name = "lbRBW";
            // 
            // lbRCW
            // 
            resources.ApplyResources(this.lbRCW, "lbRCW");
            this.lbRCW.Name = "lbRCW";
            // 
            // txtStatusFCC
            // 
            resources.ApplyResources(this.txtStatusFCC, "txtStatusFCC");
            this.txtStatusFCC.Name = "txtStatusFCC";
            this.txtStatusFCC.ReadOnly = true;
            // 
            // lbFCC
            // 
            resources.ApplyResources(this.lbFCC, "lbFCC");
            this.lbFCC.Name = "lbFCC";
            // 
            // btShutdownFCC
            // 
            resources.ApplyResources(this.btShutdownFCC, "btShutdownFCC");
            this.btShutdownFCC.Name = "btShutdownFCC";
            this.btShutdownFCC.UseVisualStyleBackColor = false;
            this.btShutdownFCC.Click += new System.EventHandler(this.btShutdownFCC_Click);
            // 
            // grpInventory
            // 
            resources.ApplyResources(this.grpInventory, "grpInventory");
            this.grpInventory.Controls.Add(this.btDenomTotal);
            this.grpInventory.Controls.Add(this.label21);
            this.grpInventory.Controls.Add(this.label20);
            this.grpInventory.Controls.Add(this.cbContent);
            this.grpInventory.Controls.Add(this.label19);
            this.grpInventory.Controls.Add(this.cbInventoryType);
            this.grpInventory.Controls.Add(this.btDenom50000);
            this.grpInventory.Controls.Add(this.label18);
            this.grpInventory.Controls.Add(this.btDenom20000);
            this.grpInventory.Controls.Add(this.label16);
            this.grpInventory.Controls.Add(this.btDenom10000);
            this.grpInventory.Controls.Add(this.label17);
            this.grpInventory.Controls.Add(this.btDenom5000);
            this.grpInventory.Controls.Add(this.label14);
            this.grpInventory.Controls.Add(this.btDenom2000);
            this.grpInventory.Controls.Add(this.label15);
            this.grpInventory.Controls.Add(this.btDenom1000);
            this.grpInventory.Controls.Add(this.label12);
            this.grpInventory.Controls.Add(this.btDenom500);
            this.grpInventory.Controls.Add(this.label13);
            this.grpInventory.Controls.Add(this.btDenom200);
            this.grpInventory.Controls.Add(this.label11);
            this.grpInventory.Controls.Add(this.btDenom100);
            this.grpInventory.Controls.Add(this.label10);
            this.grpInventory.Controls.Add(this.btDenom50);
            this.grpInventory.Controls.Add(this.label9);
            this.grpInventory.Controls.Add(this.btDenom20);
            this.grpInventory.Controls.Add(this.label8);
            this.grpInventory.Controls.Add(this.btDenom10);
            this.grpInventory.Controls.Add(this.label7);
            this.grpInventory.Controls.Add(this.btDenom5);
            this.grpInventory.Controls.Add(this.label6);
            this.grpInventory.Controls.Add(this.btDenom2);
            this.grpInventory.Controls.Add(this.label5);
            this.grpInventory.Controls.Add(this.btDenom1);
            this.grpInventory.Controls.Add(this.label4);
            this.grpInventory.Name = "grpInventory";
            this.grpInventory.TabStop = false;
            // 
            // btDenomTotal
            // 
            resources.ApplyResources(this.btDenomTotal, "btDenomTotal");
            this.btDenomTotal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.btDenomTotal.Name = "btDenomTotal";
            this.btDenomTotal.UseVisualStyleBackColor = false;
            this.btDenomTotal.Click += new System.EventHandler(this.btDenomTotal_Click);
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // cbContent
            // 
            resources.ApplyResources(this.cbContent, "cbContent");
            this.cbContent.DisplayMember = "0";
            this.cbContent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbContent.FormattingEnabled = true;
            this.cbContent.Items.AddRange(new object[] {
            resources.GetString("cbContent.Items"),
            resources.GetString("cbContent.Items1")});
            this.cbContent.Name = "cbContent";
            this.cbContent.SelectionChangeCommitted += new System.EventHandler(this.cbContent_SelectionChangeCommitted);
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // cbInventoryType
            // 
            resources.ApplyResources(this.cbInventoryType, "cbInventoryType");
            this.cbInventoryType.DisplayMember = "0";
            this.cbInventoryType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInventoryType.FormattingEnabled = true;
            this.cbInventoryType.Items.AddRange(new object[] {
            resources.GetString("cbInventoryType.Items"),
            resources.GetString("cbInventoryType.Items1"),
            resources.GetString("cbInventoryType.Items2")});
            this.cbInventoryType.Name = "cbInventoryType";
            this.cbInventoryType.SelectionChangeCommitted += new System.EventHandler(this.cbInventoryType_SelectionChangeCommitted);
            // 
            // btDenom50000
            // 
            resources.ApplyResources(this.btDenom50000, "btDenom50000");
            this.btDenom50000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom50000.Name = "btDenom50000";
            this.btDenom50000.UseVisualStyleBackColor = false;
            this.btDenom50000.Click += new System.EventHandler(this.btDenom50000_Click);
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // btDenom20000
            // 
            resources.ApplyResources(this.btDenom20000, "btDenom20000");
            this.btDenom20000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom20000.Name = "btDenom20000";
            this.btDenom20000.UseVisualStyleBackColor = false;
            this.btDenom20000.Click += new System.EventHandler(this.btDenom20000_Click);
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // btDenom10000
            // 
            resources.ApplyResources(this.btDenom10000, "btDenom10000");
            this.btDenom10000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom10000.Name = "btDenom10000";
            this.btDenom10000.UseVisualStyleBackColor = false;
            this.btDenom10000.Click += new System.EventHandler(this.btDenom10000_Click);
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // btDenom5000
            // 
            resources.ApplyResources(this.btDenom5000, "btDenom5000");
            this.btDenom5000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom5000.Name = "btDenom5000";
            this.btDenom5000.UseVisualStyleBackColor = false;
            this.btDenom5000.Click += new System.EventHandler(this.btDenom5000_Click);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // btDenom2000
            // 
            resources.ApplyResources(this.btDenom2000, "btDenom2000");
            this.btDenom2000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom2000.Name = "btDenom2000";
            this.btDenom2000.UseVisualStyleBackColor = false;
            this.btDenom2000.Click += new System.EventHandler(this.btDenom2000_Click);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // btDenom1000
            // 
            resources.ApplyResources(this.btDenom1000, "btDenom1000");
            this.btDenom1000.BackColor = System.Drawing.Color.Yellow;
            this.btDenom1000.Name = "btDenom1000";
            this.btDenom1000.UseVisualStyleBackColor = false;
            this.btDenom1000.Click += new System.EventHandler(this.btDenom1000_Click);
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // btDenom500
            // 
            resources.ApplyResources(this.btDenom500, "btDenom500");
            this.btDenom500.BackColor = System.Drawing.Color.Yellow;
            this.btDenom500.Name = "btDenom500";
            this.btDenom500.UseVisualStyleBackColor = false;
            this.btDenom500.Click += new System.EventHandler(this.btDenom500_Click);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // btDenom200
            // 
            resources.ApplyResources(this.btDenom200, "btDenom200");
            this.btDenom200.BackColor = System.Drawing.Color.Yellow;
            this.btDenom200.Name = "btDenom200";
            this.btDenom200.UseVisualStyleBackColor = false;
            this.btDenom200.Click += new System.EventHandler(this.btDenom200_Click);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // btDenom100
            // 
            resources.ApplyResources(this.btDenom100, "btDenom100");
            this.btDenom100.BackColor = System.Drawing.Color.Yellow;
            this.btDenom100.Name = "btDenom100";
            this.btDenom100.UseVisualStyleBackColor = false;
            this.btDenom100.Click += new System.EventHandler(this.btDenom100_Click);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // btDenom50
            // 
            resources.ApplyResources(this.btDenom50, "btDenom50");
            this.btDenom50.BackColor = System.Drawing.Color.Yellow;
            this.btDenom50.Name = "btDenom50";
            this.btDenom50.UseVisualStyleBackColor = false;
            this.btDenom50.Click += new System.EventHandler(this.btDenom50_Click);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // btDenom20
            // 
            resources.ApplyResources(this.btDenom20, "btDenom20");
            this.btDenom20.BackColor = System.Drawing.Color.Yellow;
            this.btDenom20.Name = "btDenom20";
            this.btDenom20.UseVisualStyleBackColor = false;
            this.btDenom20.Click += new System.EventHandler(this.btDenom20_Click);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // btDenom10
            // 
            resources.ApplyResources(this.btDenom10, "btDenom10");
            this.btDenom10.BackColor = System.Drawing.Color.Yellow;
            this.btDenom10.Name = "btDenom10";
            this.btDenom10.UseVisualStyleBackColor = false;
            this.btDenom10.Click += new System.EventHandler(this.btDenom10_Click);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // btDenom5
            // 
            resources.ApplyResources(this.btDenom5, "btDenom5");
            this.btDenom5.BackColor = System.Drawing.Color.Yellow;
            this.btDenom5.Name = "btDenom5";
            this.btDenom5.UseVisualStyleBackColor = false;
            this.btDenom5.Click += new System.EventHandler(this.btDenom5_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // btDenom2
            // 
            resources.ApplyResources(this.btDenom2, "btDenom2");
            this.btDenom2.BackColor = System.Drawing.Color.Yellow;
            this.btDenom2.Name = "btDenom2";
            this.btDenom2.UseVisualStyleBackColor = false;
            this.btDenom2.Click += new System.EventHandler(this.btDenom2_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // btDenom1
            // 
            resources.ApplyResources(this.btDenom1, "btDenom1");
            this.btDenom1.BackColor = System.Drawing.Color.Yellow;
            this.btDenom1.Name = "btDenom1";
            this.btDenom1.UseVisualStyleBackColor = false;
            this.btDenom1.Click += new System.EventHandler(this.btDenom1_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbHost,
            this.lbUser});
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            // 
            // lbHost
            // 
            resources.ApplyResources(this.lbHost, "lbHost");
            this.lbHost.Name = "lbHost";
            // 
            // lbUser
            // 
            resources.ApplyResources(this.lbUser, "lbUser");
            this.lbUser.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lbUser.Name = "lbUser";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btDepositar);
            this.flowLayoutPanel1.Controls.Add(this.btSaida);
            this.flowLayoutPanel1.Controls.Add(this.btExchange);
            this.flowLayoutPanel1.Controls.Add(this.btEntrada);
            this.flowLayoutPanel1.Controls.Add(this.btCollect);
            this.flowLayoutPanel1.Controls.Add(this.btUnlockUnit);
            this.flowLayoutPanel1.Controls.Add(this.btLockUnit);
            this.flowLayoutPanel1.Controls.Add(this.btSettings);
            this.flowLayoutPanel1.Controls.Add(this.btSair);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btDepositar
            // 
            resources.ApplyResources(this.btDepositar, "btDepositar");
            this.btDepositar.Name = "btDepositar";
            this.btDepositar.UseVisualStyleBackColor = true;
            this.btDepositar.Click += new System.EventHandler(this.btDepositar_Click);
            // 
            // btSaida
            // 
            resources.ApplyResources(this.btSaida, "btSaida");
            this.btSaida.Name = "btSaida";
            this.btSaida.UseVisualStyleBackColor = true;
            this.btSaida.Click += new System.EventHandler(this.btSaida_Click);
            // 
            // btExchange
            // 
            resources.ApplyResources(this.btExchange, "btExchange");
            this.btExchange.Name = "btExchange";
            this.btExchange.UseVisualStyleBackColor = true;
            this.btExchange.Click += new System.EventHandler(this.btExchange_Click);
            // 
            // btEntrada
            // 
            resources.ApplyResources(this.btEntrada, "btEntrada");
            this.btEntrada.Name = "btEntrada";
            this.btEntrada.UseVisualStyleBackColor = true;
            this.btEntrada.Click += new System.EventHandler(this.btEntrada_Click);
            // 
            // btCollect
            // 
            resources.ApplyResources(this.btCollect, "btCollect");
            this.btCollect.Name = "btCollect";
            this.btCollect.UseVisualStyleBackColor = true;
            this.btCollect.Click += new System.EventHandler(this.btCollect_Click);
            // 
            // btUnlockUnit
            // 
            resources.ApplyResources(this.btUnlockUnit, "btUnlockUnit");
            this.btUnlockUnit.Name = "btUnlockUnit";
            this.btUnlockUnit.UseVisualStyleBackColor = true;
            this.btUnlockUnit.Click += new System.EventHandler(this.btUnlockUnit_Click);
            // 
            // btLockUnit
            // 
            resources.ApplyResources(this.btLockUnit, "btLockUnit");
            this.btLockUnit.Name = "btLockUnit";
            this.btLockUnit.UseVisualStyleBackColor = true;
            this.btLockUnit.Click += new System.EventHandler(this.btLockUnit_Click);
            // 
            // btSettings
            // 
            resources.ApplyResources(this.btSettings, "btSettings");
            this.btSettings.Name = "btSettings";
            this.btSettings.UseVisualStyleBackColor = true;
            this.btSettings.Click += new System.EventHandler(this.btSettings_Click);
            // 
            // btSair
            // 
            resources.ApplyResources(this.btSair, "btSair");
            this.btSair.Name = "btSair";
            this.btSair.UseVisualStyleBackColor = true;
            this.btSair.Click += new System.EventHandler(this.button1_Click);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.grpInventory);
            this.Controls.Add(this.btShutdownFCC);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btRestartFCC);
            this.Controls.Add(this.btResetMachine);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpInventory.ResumeLayout(false);
            this.grpInventory.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button btResetMachine;
    private System.Windows.Forms.Button btRestartFCC;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label lbRBW;
    private System.Windows.Forms.Label lbRCW;
    private System.Windows.Forms.TextBox txtStatusFCC;
    private System.Windows.Forms.Label lbFCC;
    private System.Windows.Forms.Button btShutdownFCC;
    private System.Windows.Forms.GroupBox grpInventory;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button btDenom1;
    private System.Windows.Forms.Button btDenom200;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Button btDenom100;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Button btDenom50;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Button btDenom20;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Button btDenom10;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Button btDenom5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Button btDenom2;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button btDenom50000;
    private System.Windows.Forms.Label label18;
    private System.Windows.Forms.Button btDenom20000;
    private System.Windows.Forms.Label label16;
    private System.Windows.Forms.Button btDenom10000;
    private System.Windows.Forms.Label label17;
    private System.Windows.Forms.Button btDenom5000;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Button btDenom2000;
    private System.Windows.Forms.Label label15;
    private System.Windows.Forms.Button btDenom1000;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Button btDenom500;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.ComboBox cbInventoryType;
    private System.Windows.Forms.Label label19;
    private System.Windows.Forms.Label label20;
    private System.Windows.Forms.ComboBox cbContent;
    private System.Windows.Forms.Button btDenomTotal;
    private System.Windows.Forms.Label label21;
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Button btLockUnit;
    private System.Windows.Forms.Button btUnlockUnit;
    private System.Windows.Forms.Button btCollect;
    private System.Windows.Forms.Button btSaida;
    private System.Windows.Forms.Button btEntrada;
    private System.Windows.Forms.Button btDepositar;
    private System.Windows.Forms.ToolStripStatusLabel lbHost;
    private System.Windows.Forms.ToolStripStatusLabel lbUser;
    private System.Windows.Forms.TextBox txtStatusNotes;
    private System.Windows.Forms.TextBox txtStatusCoins;
    private System.Windows.Forms.Button btExchange;
    private System.Windows.Forms.Button btSair;
    private System.Windows.Forms.Button btSettings;
  }
}

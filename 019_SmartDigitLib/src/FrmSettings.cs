/*
 * A fixed-size dialog that edits a SmartDigitSettings object in place. The constructor sets the
 * thread culture, builds the controls and copies the settings into text boxes. The OK handler
 * writes the text boxes back into that same object and then closes with OK. Cancel closes through
 * the button's DialogResult and leaves the settings unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using SmartDigitLib.Properties;

namespace SmartDigitLib
{
    public class FrmSettings : Form
    {
        public SmartDigitSettings Settings { get; }

        public FrmSettings(SmartDigitSettings settings, string language)
        {
            // The culture is set before InitializeComponent so that ApplyResources loads the texts
            // and layout for the given language. The culture stays in effect on the calling thread
            // after the dialog closes, and an unknown culture name makes CultureInfo throw.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);

            InitializeComponent();

            // Settings keeps the caller's reference, so values written in BtOK_Click are seen by
            // the caller directly.
            Settings = settings;
            URL.Text      = settings.Url;
            username.Text = settings.Auth.Username;
            password.Text = settings.Auth.Password;
            company.Text  = settings.Company;
            store.Text    = settings.Store;
        }

        private void Painel_Paint(object sender, PaintEventArgs e)
        {
            // An angle of 90 degrees draws a vertical gradient from the darker colour at the top
            // to the lighter one at the bottom.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(Painel.ClientRectangle, Color.FromArgb(91, 100, 118), Color.FromArgb(124, 134, 151), 90f);
            e.Graphics.FillRectangle(linearGradientBrush, Painel.ClientRectangle);
        }

        private void PanelFill_Paint(object sender, PaintEventArgs e)
        {
            // Same vertical gradient, from opaque black down to a blue-grey with alpha 200 of 255.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(PanelFill.ClientRectangle, Color.Black, Color.FromArgb(200, 88, 97, 113), 90f);
            e.Graphics.FillRectangle(linearGradientBrush, PanelFill.ClientRectangle);
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            Settings.Url = URL.Text;
            Settings.Auth.Username = username.Text;
            Settings.Auth.Password = password.Text;
            Settings.Company = company.Text;
            Settings.Store = store.Text;

            // Setting DialogResult closes the modally shown form and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }

#region Windows Forms
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The child components are disposed only on the explicit Dispose path, not from the
            // finalizer.
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private Panel Painel;
        private Panel PanelFill;
        private TextBox URL;
        private Label label1;
        private Button btCancel;
        private Button btOK;
        private TextBox username;
        private Label label2;
        private TextBox password;
        private Label label3;
        private Label label4;
        private TextBox company;
        private Label label5;
        private TextBox store;

        /// <summary>
        /// Each control takes the properties stored for its name in the form's resources, chosen by
        /// the current UI culture. Event hooks, button images and the password mask are set
        /// directly in code.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmSettings));
            Painel = new Panel();
            btOK = new Button();
            btCancel = new Button();
            PanelFill = new Panel();
            URL = new TextBox();
            label1 = new Label();
            username = new TextBox();
            label2 = new Label();
            password = new TextBox();
            label3 = new Label();
            label4 = new Label();
            company = new TextBox();
            label5 = new Label();
            store = new TextBox();
            Painel.SuspendLayout();
            SuspendLayout();
            // 
            // Painel
            // 
            resources.ApplyResources(Painel, "Painel");
            Painel.Controls.Add(btOK);
            Painel.Controls.Add(btCancel);
            Painel.Controls.Add(PanelFill);
            Painel.Name = "Painel";
            Painel.Paint += new PaintEventHandler(Painel_Paint);
            // 
            // btOK
            // 
            resources.ApplyResources(btOK, "btOK");
            btOK.Image = Properties.Resources.ok_24;
            btOK.Name = "btOK";
            btOK.UseVisualStyleBackColor = true;
            btOK.Click += new EventHandler(BtOK_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(btCancel, "btCancel");
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Image = Properties.Resources.cancelar_24;
            btCancel.Name = "btCancel";
            btCancel.UseVisualStyleBackColor = true;
            // 
            // PanelFill
            // 
            resources.ApplyResources(PanelFill, "PanelFill");
            PanelFill.Name = "PanelFill";
            PanelFill.Paint += new PaintEventHandler(PanelFill_Paint);
            // 
            // URL
            // 
            resources.ApplyResources(URL, "URL");
            URL.Name = "URL";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // username
            // 
            resources.ApplyResources(username, "username");
            username.Name = "username";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // password
            // 
            resources.ApplyResources(password, "password");
            password.Name = "password";
            password.UseSystemPasswordChar = true;
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // company
            // 
            resources.ApplyResources(company, "company");
            company.Name = "company";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // store
            // 
            resources.ApplyResources(store, "store");
            store.Name = "store";
            // 
            // FrmSettings
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Silver;
            Controls.Add(label5);
            Controls.Add(store);
            Controls.Add(label4);
            Controls.Add(company);
            Controls.Add(label3);
            Controls.Add(password);
            Controls.Add(label2);
            Controls.Add(username);
            Controls.Add(label1);
            Controls.Add(URL);
            Controls.Add(Painel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmSettings";
            ShowIcon = false;
            ShowInTaskbar = false;
            Painel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }
#endregion
    }
}

/*
 * Edits the host, protocol and show_background values held in the App settings. The constructor
 * loads the saved values into the controls, OK writes them back and saves them, and either button
 * closes the dialog through DialogResult.
 */
using Properties = PrideVia.Properties;
using System;
using System.Windows.Forms;

namespace PrideVia.Views {

    public partial class SettingsForm : Form {

        public SettingsForm() {
            InitializeComponent();

            tbHost.Text = Properties.App.Default.host;
            cbProtocol.Text = Properties.App.Default.protocol;
            ckFullscreen.Checked = Properties.App.Default.show_background;
        }

        private void btOK_Click(object sender, EventArgs e) {
            Properties.App.Default.host = tbHost.Text;
            Properties.App.Default.protocol = cbProtocol.Text;
            Properties.App.Default.show_background = ckFullscreen.Checked;

            // Save persists the values so they are read back the next time the form is built.
            Properties.App.Default.Save();

            DialogResult = DialogResult.OK;
        }

        private void btCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }
    }
}

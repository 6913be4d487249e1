/*
 * Dialog that shows a posto's stored device address, lets the user edit it, and saves it when
 * Confirmar is clicked. The injected settings service handles both the load and the save.
 */
using System;
using System.Windows.Forms;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    public partial class FrmComercia : Form
    {
        private IZSSettingsService _service;
        private SettingsRequest _request;

        public FrmComercia(IZSSettingsService service, SettingsRequest request)
        {
            InitializeComponent();
            _service = service;
            _request = request;
        }

        private void FrmComercia_Load(object sender, EventArgs e)
        {
            lblPosto.Text = _request.Posto.ToString();

            // The posto number is shown first, and then its current configuration is loaded to
            // fill the address box.
            ConfigOptionsComerciaDto config = _service.LoadConfigComercia(_request.Posto);

            txtDeviceIP.Text = config.Ip;

        }

        private void FrmComercia_Shown(object sender, EventArgs e)
        {
            // Setting TopMost and then calling Activate brings the dialog to the front when it
            // appears.
            TopMost = true;
            Show();
            Activate();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // Saves the text unchanged under the "COMERCIA IP" key. The button's OK DialogResult
            // then closes the dialog.
            _service.UpdateOrInsertConfig(_request.Posto, "COMERCIA IP", txtDeviceIP.Text);
        }
    }
}

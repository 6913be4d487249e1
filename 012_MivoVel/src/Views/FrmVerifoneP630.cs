using System.Windows.Forms;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    /// <summary>
    /// The P630's address; "emulator-host:port" selects the terminal simulator.
    /// </summary>
    public class FrmVerifoneP630 : FrmDeviceSettings
    {
        private readonly TextBox txtDeviceIP;

        public FrmVerifoneP630(IZSSettingsService service, SettingsRequest request) : base(service, request, "Verifone P630")
        {
            txtDeviceIP = AddField("IP do terminal", new TextBox());
        }

        protected override void LoadSettings() => txtDeviceIP.Text = _service.LoadConfigVerifoneP630(_request.Posto).DeviceIp;

        protected override void SaveSettings() => _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVerifoneP630Dto.DEVICE_IP, txtDeviceIP.Text);
    }
}

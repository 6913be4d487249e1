using System.Windows.Forms;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    public class FrmPaytef : FrmDeviceSettings
    {
        private readonly TextBox txtDeviceIP;

        public FrmPaytef(IZSSettingsService service, SettingsRequest request) : base(service, request, "Paytef")
        {
            txtDeviceIP = AddField("IP do terminal", new TextBox());
        }

        protected override void LoadSettings() => txtDeviceIP.Text = _service.LoadConfigPaytef(_request.Posto).Ip;

        protected override void SaveSettings() => _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsPaytefDto.IP, txtDeviceIP.Text);
    }
}

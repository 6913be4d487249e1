using System.Windows.Forms;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    public class FrmVivaWallet : FrmDeviceSettings
    {
        private readonly TextBox txtClientId;
        private readonly TextBox txtClientSecret;
        private readonly TextBox txtSourceCode;
        private readonly TextBox txtDeviceIP;
        private readonly TextBox txtDevicePort;

        public FrmVivaWallet(IZSSettingsService service, SettingsRequest request) : base(service, request, "Viva Wallet")
        {
            txtClientId = AddField("Client ID", new TextBox());
            txtClientSecret = AddField("Client secret", new TextBox { UseSystemPasswordChar = true });
            txtSourceCode = AddField("Source code", new TextBox());
            txtDeviceIP = AddField("IP do terminal", new TextBox());
            txtDevicePort = AddField("Porta do terminal", new TextBox());
        }

        protected override void LoadSettings()
        {
            var config = _service.LoadConfigVivaWallet(_request.Posto);
            txtClientId.Text = config.ClientId;
            txtClientSecret.Text = config.ClientSecret;
            txtSourceCode.Text = config.SourceCode;
            txtDeviceIP.Text = config.DeviceIP;
            txtDevicePort.Text = config.DevicePort;
        }

        protected override void SaveSettings()
        {
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVivaWalletDto.CLIENT_ID, txtClientId.Text);
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVivaWalletDto.CLIENT_SECRET, txtClientSecret.Text);
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVivaWalletDto.SOURCE_CODE, txtSourceCode.Text);
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVivaWalletDto.DEVICE_IP, txtDeviceIP.Text);
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsVivaWalletDto.DEVICE_PORT, txtDevicePort.Text);
        }
    }
}

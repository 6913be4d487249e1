using System.Linq;
using System.Windows.Forms;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.Views
{
    /// <summary>
    /// The serial terminals (Ingenico, Verifone VX and P400, myPOS): model, COM port, speed and who prints the receipt.
    /// </summary>
    public class FrmTPA : FrmDeviceSettings
    {
        private static readonly (DeviceModelEnum Model, string Name)[] Models =
            [(DeviceModelEnum.Ingenico, "Ingenico"), (DeviceModelEnum.Verifone_VX, "Verifone VX"), (DeviceModelEnum.myPOS, "myPOS"), (DeviceModelEnum.Verifone_P400, "Verifone P400")];

        private readonly ComboBox cbModel;
        private readonly NumericUpDown numPort;
        private readonly ComboBox cbBaudRate;
        private readonly NumericUpDown numPrintMode;

        public FrmTPA(IZSSettingsService service, SettingsRequest request) : base(service, request, "TPA")
        {
            cbModel = AddField("Modelo do TPA", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbModel.Items.AddRange(Models.Select(m => (object)m.Name).ToArray());
            numPort = AddField("Porta COM", new NumericUpDown { Minimum = 1, Maximum = 256 });
            cbBaudRate = AddField("Velocidade", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cbBaudRate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            numPrintMode = AddField("Talão em", new NumericUpDown { Minimum = 0, Maximum = 9 });
        }

        protected override void LoadSettings()
        {
            var config = _service.LoadConfigTPA(_request.Posto);
            int model = _request.DeviceModel.HasValue ? (int)_request.DeviceModel.Value : config.Model;
            cbModel.SelectedIndex = System.Array.FindIndex(Models, m => (int)m.Model == model);
            numPort.Value = System.Math.Clamp(config.Port, 1, 256);
            cbBaudRate.SelectedItem = config.BaudRate.ToString();
            numPrintMode.Value = System.Math.Clamp(config.PrintMode, 0, 9);
        }

        protected override void SaveSettings()
        {
            if (cbModel.SelectedIndex >= 0)
                _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsTPADto.MODELO, ((int)Models[cbModel.SelectedIndex].Model).ToString());
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsTPADto.PORTA, numPort.Value.ToString());
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsTPADto.VELOCIDADE, (string?)cbBaudRate.SelectedItem ?? "9600");
            _service.UpdateOrInsertConfig(_request.Posto, ConfigOptionsTPADto.TICKET, numPrintMode.Value.ToString());
        }
    }
}

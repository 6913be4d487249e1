using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace Bravanor.Adapters.Settings;

/// <summary>
/// A station's (posto's) terminal settings, read from and written to ConfigPostos under the keys of ConfigPostoDto.
/// A key with no row reads as empty (0 for numbers, false for flags).
/// </summary>
public class ZSSettingsService : IZSSettingsService
{
    private readonly IConfigPostosRepository _repository;
    private int _posto;

    public ZSSettingsService(IConfigPostosRepository repository)
    {
        _repository = repository;
    }

    public IZSSettingsService SetPosto(int posto)
    {
        _posto = posto;
        return this;
    }

    public void ExecuteSettingsAsync(SettingsRequest request) => SetPosto(request.Posto);

    private Dictionary<string, string> Load(int posto, List<string> keys) =>
        _repository.GetOpcoesByKeys(posto, keys).Result;

    private static string Text(Dictionary<string, string> values, string key) =>
        values.TryGetValue(key, out var value) ? value : string.Empty;

    private static int Number(Dictionary<string, string> values, string key) =>
        int.TryParse(Text(values, key).Trim(), out var value) ? value : 0;

    private static bool Flag(Dictionary<string, string> values, string key) =>
        Text(values, key).Trim() is "1" || bool.TryParse(Text(values, key).Trim(), out var value) && value;

    public ConfigOptionsTPADto LoadConfigTPA(int posto)
    {
        var v = Load(posto, ConfigOptionsTPADto.Keys);
        return new ConfigOptionsTPADto
        {
            Port = Number(v, ConfigOptionsTPADto.PORTA),
            BaudRate = Number(v, ConfigOptionsTPADto.VELOCIDADE),
            Model = Number(v, ConfigOptionsTPADto.MODELO),
            PrintMode = Number(v, ConfigOptionsTPADto.TICKET),
        };
    }

    public ConfigOptionsPaymentSenseDto LoadConfigPaymentsense(int posto)
    {
        var v = Load(posto, ConfigOptionsPaymentSenseDto.Keys);
        return new ConfigOptionsPaymentSenseDto
        {
            APIAdress = Text(v, ConfigOptionsPaymentSenseDto.HOST),
            APIKey = Text(v, ConfigOptionsPaymentSenseDto.API_KEY),
            InstallerId = Text(v, ConfigOptionsPaymentSenseDto.INSTALLER_ID),
            POSIdentifier = Text(v, ConfigOptionsPaymentSenseDto.POS_ID),
            TerminalId = Text(v, ConfigOptionsPaymentSenseDto.TERMINAL),
        };
    }

    public ConfigOptionsVivaWalletDto LoadConfigVivaWallet(int posto)
    {
        var v = Load(posto, ConfigOptionsVivaWalletDto.Keys);
        return new ConfigOptionsVivaWalletDto
        {
            ClientId = Text(v, ConfigOptionsVivaWalletDto.CLIENT_ID),
            DeviceIP = Text(v, ConfigOptionsVivaWalletDto.DEVICE_IP),
            DevicePort = Text(v, ConfigOptionsVivaWalletDto.DEVICE_PORT),
            ClientSecret = Text(v, ConfigOptionsVivaWalletDto.CLIENT_SECRET),
            SourceCode = Text(v, ConfigOptionsVivaWalletDto.SOURCE_CODE),
        };
    }

    public ConfigOptionsPaybyrdDto LoadConfigPaybyrd(int posto)
    {
        var v = Load(posto, ConfigOptionsPaybyrdDto.Keys);
        return new ConfigOptionsPaybyrdDto
        {
            ApiKey = Text(v, ConfigOptionsPaybyrdDto.API_KEY),
            DeviceSerialNumber = Text(v, ConfigOptionsPaybyrdDto.DEVICE_SERIAL_NUMBER),
        };
    }

    public ConfigOptionsPaytefDto LoadConfigPaytef(int posto) =>
        new() { Ip = Text(Load(posto, ConfigOptionsPaytefDto.Keys), ConfigOptionsPaytefDto.IP) };

    public ConfigOptionsComerciaDto LoadConfigComercia(int posto) =>
        new() { Ip = Text(Load(posto, ConfigOptionsComerciaDto.Keys), ConfigOptionsComerciaDto.IP) };

    public ConfigOptionsVerifoneP630Dto LoadConfigVerifoneP630(int posto) =>
        new() { DeviceIp = Text(Load(posto, ConfigOptionsVerifoneP630Dto.Keys), ConfigOptionsVerifoneP630Dto.DEVICE_IP) };

    public ConfigOptionsMBConnectDto LoadConfigMBConnect(int posto) =>
        new() { DeviceIp = Text(Load(posto, ConfigOptionsMBConnectDto.Keys), ConfigOptionsMBConnectDto.DEVICE_IP) };

    public ConfigOptionsVivaWalletEvraRaDto LoadConfigVivaWalletEvraRa(int posto)
    {
        var v = Load(posto, ConfigOptionsVivaWalletEvraRaDto.Keys);
        return new ConfigOptionsVivaWalletEvraRaDto
        {
            TerminalSerialNumber = Text(v, ConfigOptionsVivaWalletEvraRaDto.TERMINAL_SERIAL_NUMBER),
            ApiKey = Text(v, ConfigOptionsVivaWalletEvraRaDto.API_KEY),
            ApiSecret = Text(v, ConfigOptionsVivaWalletEvraRaDto.API_SECRET),
            MerchantId = Text(v, ConfigOptionsVivaWalletEvraRaDto.MERCHANT_ID),
            ClientId = Text(v, ConfigOptionsVivaWalletEvraRaDto.CLIENT_ID),
            SourceCode = Text(v, ConfigOptionsVivaWalletEvraRaDto.SOURCE_CODE),
            ApiEnvironment = Number(v, ConfigOptionsVivaWalletEvraRaDto.API_ENVIRONMENT),
            ISVMode = Number(v, ConfigOptionsVivaWalletEvraRaDto.ISV_MODE),
        };
    }

    public ConfigOptionsSumUpDto LoadConfigSumUp(int posto)
    {
        var v = Load(posto, ConfigOptionsSumUpDto.Keys);
        return new ConfigOptionsSumUpDto
        {
            TerminalSerialNumber = Text(v, ConfigOptionsSumUpDto.TERMINAL_SERIAL_NUMBER),
            MerchantId = Text(v, ConfigOptionsSumUpDto.MERCHANT_ID),
            ParingCode = Text(v, ConfigOptionsSumUpDto.PARING_CODE),
            ApiEnvironment = Number(v, ConfigOptionsSumUpDto.API_ENVIRONMENT),
        };
    }

    public ConfigOptionsRevolutDto LoadConfigRevolut(int posto)
    {
        var v = Load(posto, ConfigOptionsRevolutDto.Keys);
        return new ConfigOptionsRevolutDto
        {
            ApiKey = Text(v, ConfigOptionsRevolutDto.API_KEY),
            LocationId = Text(v, ConfigOptionsRevolutDto.LOCATION_ID),
            TerminalId = Text(v, ConfigOptionsRevolutDto.TERMINAL_ID),
            Sandbox = Flag(v, ConfigOptionsRevolutDto.SANDBOX),
        };
    }

    public ConfigPostoDto LoadTPAsConfigFromBD(int posto) => new()
    {
        OpTPA = LoadConfigTPA(posto),
        OpPaytef = LoadConfigPaytef(posto),
        OpVivaWallet = LoadConfigVivaWallet(posto),
        OpPaybyrd = LoadConfigPaybyrd(posto),
        OpPaymentSense = LoadConfigPaymentsense(posto),
        OpComercia = LoadConfigComercia(posto),
        OpVerifoneP630 = LoadConfigVerifoneP630(posto),
        OpMBConnect = LoadConfigMBConnect(posto),
        OpVivaWalletEvraRa = LoadConfigVivaWalletEvraRa(posto),
    };

    public void UpdateConfig(int posto, string chave, string valor) => _repository.Update(posto, chave, valor).Wait();

    public void UpdateOrInsertConfig(int posto, string chave, string valor) => _repository.UpdateOrInsert(posto, chave, valor).Wait();
}

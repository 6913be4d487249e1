/*
 * Contract for per-posto settings. SetPosto returns an IZSSettingsService, so calls can be
 * chained. ExecuteSettingsAsync runs a settings request. Each LoadConfig method returns the
 * configuration DTO for one payment terminal kind at a given posto. UpdateConfig and
 * UpdateOrInsertConfig write a valor under a chave for a posto.
 */
using System.Runtime.InteropServices;
using Bravanor.Infra.Model;
using Bravanor.Ports.Settings;

namespace Bravanor.Ports.Service;

[Guid("0B41D9DB-B0EA-4020-A2A0-1D93A2C864C7")]
public interface IZSSettingsService
{
    IZSSettingsService SetPosto(int posto);

    void ExecuteSettingsAsync(SettingsRequest request);

    ConfigOptionsPaymentSenseDto LoadConfigPaymentsense(int posto);

    ConfigOptionsVivaWalletDto LoadConfigVivaWallet(int posto);

    ConfigOptionsPaybyrdDto LoadConfigPaybyrd(int posto);

    ConfigOptionsPaytefDto LoadConfigPaytef(int posto);

    ConfigOptionsComerciaDto LoadConfigComercia(int posto);

    ConfigOptionsVerifoneP630Dto LoadConfigVerifoneP630(int posto);

    ConfigOptionsTPADto LoadConfigTPA(int posto);

    ConfigPostoDto LoadTPAsConfigFromBD(int posto);

    void UpdateConfig(int posto, string chave, string valor);

    void UpdateOrInsertConfig(int posto, string chave, string valor);
    
    ConfigOptionsMBConnectDto LoadConfigMBConnect(int posto);
    
    ConfigOptionsVivaWalletEvraRaDto LoadConfigVivaWalletEvraRa(int posto);
    ConfigOptionsSumUpDto LoadConfigSumUp(int posto);
    ConfigOptionsRevolutDto LoadConfigRevolut(int posto);
}

namespace Bravanor.Ports.Settings;

/// <summary>
/// Values are not contiguous, so keep the explicit numbers when adding models.
/// </summary>
public enum DeviceModelEnum
{
    Ingenico = 2,
    Verifone_VX = 3,
    myPOS = 4,
    Verifone_P400 = 6,
    VivaWallet = 7,
    Paybyrd = 8,
    Paytef = 9,
    Comercia = 10,
    Paymentsense = 11,
    Verifone_P630 = 12
}

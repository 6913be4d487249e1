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
    Verifone_P630 = 12,
    // The names the host's settings route uses for the same devices.
    VivaWallet_POS = VivaWallet,
    Paybyrd_POS = Paybyrd,
    Paytef_POS = Paytef,
    Comercia_Global_POS = Comercia,
    Paymentsense_POS = Paymentsense,
    Verifone_P630_PC_POS = Verifone_P630
}

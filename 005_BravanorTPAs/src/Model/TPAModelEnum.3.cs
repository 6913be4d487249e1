/*
 * Identifies the terminal model an adapter serves; adapters pass their value to the base
 * constructor, and NONE is zero.
 */
namespace Bravanor.TPAs.Model
{
    public enum TPAModelEnum
    {
        NONE = 0,
        INGENICO = 1,
        VERIFONE_VX = 2,
        VERIFONE_P400 = 3,
        VERIFONE_P630 = 4,
        MYPOS = 5,
        MPOS = 6,
        VIVAWALLET = 7,
        VIVAWALLET_EVRARA = 8,
        PAYBYRD = 9,
        PAYTEF = 10,
        COMERCIA = 11,
        PAYMENTSENSE = 12,
        SALTPAY = 13,
        MBCONNECT = 14
    }
}

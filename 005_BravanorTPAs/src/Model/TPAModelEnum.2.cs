/*
 * Lists the supported terminal models with implicit sequential values, then gives each model a
 * lowercase alias holding the same number, so either spelling maps to one value.
 */
namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// Lista dos modelos de TPAs suportados
    /// </summary>
    public enum TPAModelEnum
    {
        /// <summary>
        /// NONE is 0 and has no alias; values rise by one from here, so COMERCIA is 11 and REVOLUT
        /// is 16.
        /// </summary>
        NONE = 0,
        INGENICO,
        VERIFONE_VX,
        VERIFONE_P400,
        VERIFONE_P630,
        MYPOS,
        MPOS,
        VIVAWALLET,
        VIVAWALLET_EVRARA,
        PAYBYRD,
        PAYTEF,
        COMERCIA,
        PAYMENTSENSE,
        SALTPAY,
        MBCONNECT,
        SUMUP,
        REVOLUT,
        // The names the TPA service uses for the same models.
        ingenico_zone = INGENICO,
        verifone_vx = VERIFONE_VX,
        verifone_p400 = VERIFONE_P400,
        verifone_p630 = VERIFONE_P630,
        mypos_lokal = MYPOS,
        mypos_zone = MPOS,
        vivawallet = VIVAWALLET,
        vivawallet_evrara = VIVAWALLET_EVRARA,
        paybyrd = PAYBYRD,
        paytef = PAYTEF,
        comercia = COMERCIA,
        paymentsense = PAYMENTSENSE,
        saltpay = SALTPAY,
        mb_connect = MBCONNECT,
        sumup = SUMUP,
        revolut = REVOLUT
    }
}

namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// Lista dos modelos de TPAs suportados
    /// </summary>
    public enum TPAModelEnum
    {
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
        REVOLUT
    }
}

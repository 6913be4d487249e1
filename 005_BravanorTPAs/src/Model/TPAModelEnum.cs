/*
 * Maps terminal model enum values to fixed display names and defines a flat record of terminal
 * details held as plain settable strings.
 */
namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// Carries descriptive data about a terminal; every property is a free-form string with no
    /// validation or defaults beyond null.
    /// </summary>
    public class TPADetails
    {
        public string ConnectionType { get; set; }
        public string SerialNumber { get; set; }
        public string SDK { get; set; }
        public string AppInformation { get; set; }
        public string State { get; set; }
    }

    public static class TPAModelEnumHelper
    {
        /// <summary>
        /// Each name is written out by hand rather than derived from the enum member, so
        /// VIVAWALLET_EVRARA becomes "VivaWallet_EvraRa". A model with no case here, including any
        /// newly added one, falls to the default and yields an empty string.
        /// </summary>
        public static string GetTPAModelName(TPAModelEnum model)
        {
            switch (model)
            {
                case TPAModelEnum.INGENICO: return "Ingenico";
                case TPAModelEnum.VERIFONE_VX: return "Verifone_VX";
                case TPAModelEnum.VERIFONE_P400: return "Verifone_P400";
                case TPAModelEnum.VERIFONE_P630: return "Verifone_P630";
                case TPAModelEnum.MYPOS: return "MyPOS";
                case TPAModelEnum.MPOS: return "MPOS";
                case TPAModelEnum.VIVAWALLET: return "VivaWallet";
                case TPAModelEnum.VIVAWALLET_EVRARA: return "VivaWallet_EvraRa";
                case TPAModelEnum.PAYBYRD: return "PayByrd";
                case TPAModelEnum.PAYTEF: return "PayTef";
                case TPAModelEnum.COMERCIA: return "Comercia";
                case TPAModelEnum.PAYMENTSENSE: return "PaymentSense";
                case TPAModelEnum.SALTPAY: return "SaltPay";
                case TPAModelEnum.MBCONNECT: return "MBConnect";
                case TPAModelEnum.SUMUP: return "SumUp";
                case TPAModelEnum.REVOLUT: return "Revolut";
                default: return "";
            }
        }
    }
}

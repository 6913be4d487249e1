/*
 * Holds typed views of device settings for a posto. Each option class pairs a static Keys list of
 * Chave strings, as stored in the ConfigPostos table, with properties for their values, and
 * ConfigPostoDto groups one instance of each of nine option classes. A Keys list fits
 * GetOpcoesByKeys, which takes a list of keys and returns the matching Chave/Valor pairs for the
 * OPCOES section. The last two option classes in the file have no property in ConfigPostoDto.
 */
using Bravanor.Commons;
using Bravanor.Model.Database;

namespace Bravanor.Infra.Model
{
    /// <summary>
    /// Every property starts null, and nothing in this class fills them.
    /// </summary>
    public class ConfigPostoDto
    {
        public ConfigOptionsTPADto OpTPA { get; set; }
        public ConfigOptionsPaytefDto OpPaytef { get; set; }
        public ConfigOptionsVivaWalletDto OpVivaWallet { get; set; }
        public ConfigOptionsPaybyrdDto OpPaybyrd { get; set; }
        public ConfigOptionsPaymentSenseDto OpPaymentSense { get; set; }
        public ConfigOptionsComerciaDto OpComercia { get; set; }
        public ConfigOptionsVerifoneP630Dto OpVerifoneP630 { get; set; }
        public ConfigOptionsMBConnectDto OpMBConnect { get; set; }
        public ConfigOptionsVivaWalletEvraRaDto OpVivaWalletEvraRa { get; set; }
    }

    #region TPA
    public class ConfigOptionsTPADto
    {
        /// <summary>
        /// Holds the four Chave strings for this class, one for each int property below.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            PORTA,
            VELOCIDADE,
            MODELO,
            TICKET
        };

        /// <summary>
        /// Lookups compare these strings with the stored Chave, so changing a constant's text stops
        /// existing rows from matching it.
        /// </summary>
        public const string PORTA = "PORTA DO TPA";
        public const string VELOCIDADE = "VELOCIDADE DO TPA";
        public const string MODELO = "MODELO DO TPA";
        public const string TICKET = "TICKET EM";
        
        public int Port { get; set; } //Porta COM associada
        public int BaudRate { get; set; } //Velocidade do TPA
        public int Model { get; set; } //Modelo do TPA
        public int PrintMode { get; set; } //Comprovativo do TPA

        /// <summary>
        /// Maps the numeric Model to a display name: values 2, 3, 4 and 6 to 12 each have a case,
        /// while any other value, such as 5, throws EZSHardwareNotFoundException with the message
        /// "TPA 5 not found".
        /// </summary>
        public string GetTPAModelName()
        {
            switch (this.Model)
            {
                case 2: { return "Ingenico"; }
                case 3: { return "Verifone_VX"; }
                case 4: { return "myPOS"; }
                case 6: { return "Verifone P400"; }
                case 7: { return "VivaWallet"; }
                case 8: { return "Paybyrd"; }
                case 9: { return "Paytef"; }
                case 10: { return "Comercia"; }
                case 11: { return "Paymentsense"; }
                case 12: { return "Verifone P630"; }
                default:
                    { throw new EZSHardwareNotFoundException($"TPA {this.Model} not found"); }
            }
        }

    }
    #endregion

    #region Payment sense
    public class ConfigOptionsPaymentSenseDto
    {
        /// <summary>
        /// The order here differs from the properties below: INSTALLER_ID comes before POS_ID,
        /// while POSIdentifier comes before InstallerId, so a list index does not identify a
        /// property.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            HOST,
            API_KEY,
            INSTALLER_ID,
            POS_ID,
            TERMINAL
        };

        public const string HOST = "PAYMENTSENSE HOST";
        public const string API_KEY = "PAYMENTSENSE API KEY";
        public const string INSTALLER_ID = "PAYMENTSENSE INSTALLER ID";
        public const string POS_ID = "PAYMENTSENSE POS ID";
        public const string TERMINAL = "PAYMENTSENSE TERMINAL";

        public string APIAdress { get; set; }
        public string APIKey { get; set; }
        public string POSIdentifier { get; set; }
        public string InstallerId { get; set; }
        public string TerminalId { get; set; }
    }
    #endregion

    #region PayByrd
    public class ConfigOptionsPaybyrdDto
    {
        /// <summary>
        /// Two keys, each paired with a string property below.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            API_KEY,
            DEVICE_SERIAL_NUMBER
        };

        public const string API_KEY = "PAYBYRD APIKEY";
        public const string DEVICE_SERIAL_NUMBER = "PAYBYRD SERIAL NUMBER";

        public string ApiKey { get; set; }
        public string DeviceSerialNumber { get; set; }
    }
    #endregion

    #region VivaWallet (Cloud)
    public class ConfigOptionsVivaWalletDto
    {
        public static List<string> Keys = new List<string>()
        {
            CLIENT_ID,
            DEVICE_IP,
            DEVICE_PORT,
            CLIENT_SECRET,
            SOURCE_CODE,
        };

        /// <summary>
        /// These key strings use underscores where the other classes use spaces, so the stored
        /// Chave has to be spelled the same way.
        /// </summary>
        public const string CLIENT_ID = "VIVAWALLET_CLIENT_ID";
        public const string DEVICE_IP = "VIVAWALLET_DEVICE_IP";
        public const string DEVICE_PORT = "VIVAWALLET_DEVICE_PORT";
        public const string CLIENT_SECRET = "VIVAWALLET_SECRET";
        public const string SOURCE_CODE = "VIVAWALLET_SOURCE_CODE";

        public string DeviceIP { get; set; }
        public string DevicePort { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string SourceCode { get; set; }
    }
    #endregion

    #region Paytef
    public class ConfigOptionsPaytefDto
    {
        /// <summary>
        /// With a single key, a lookup using this list returns at most one pair for a posto.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            IP,
        };

        public const string IP = "PAYTEF IP";

        public string Ip { get; set; }
    }
    #endregion

    #region Comercia
    public class ConfigOptionsComerciaDto
    {
        /// <summary>
        /// As with the class above, one key paired with one string property, so a lookup returns at
        /// most one pair.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            IP,
        };

        public const string IP = "COMERCIA IP";

        public string Ip { get; set; }
    }
    #endregion

    #region Verifone P630
    public class ConfigOptionsVerifoneP630Dto
    {
        /// <summary>
        /// One key for the device address, held as a string in DeviceIp.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            DEVICE_IP
        };

        public const string DEVICE_IP = "VERIFONE P630 IP";
        public string DeviceIp { get; set; }
    }
    #endregion

    #region MBConnect
    public class ConfigOptionsMBConnectDto
    {

        /// <summary>
        /// One key, held as a string in DeviceIp, the same shape as the class above.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            DEVICE_IP
        };

        public const string DEVICE_IP = "MBCONNECT IP";

        public string DeviceIp { get; set; }
    }
    #endregion

    #region VivaWallet (EvraRa)
    public class ConfigOptionsVivaWalletEvraRaDto
    {
        /// <summary>
        /// Eight keys: ApiEnvironment and ISVMode are ints, while the other six values are strings.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            API_KEY,
            API_SECRET,
            TERMINAL_SERIAL_NUMBER,
            MERCHANT_ID,
            CLIENT_ID,
            SOURCE_CODE,
            API_ENVIRONMENT,
            ISV_MODE
        };

        public const string TERMINAL_SERIAL_NUMBER = "VIVAWALLET EVRARA TERMINAL";
        public const string API_KEY = "VIVAWALLET EVRARA API KEY";
        public const string API_SECRET = "VIVAWALLET EVRARA API SECRET";
        public const string MERCHANT_ID = "VIVAWALLET EVRARA MERCHANT ID";
        public const string CLIENT_ID = "VIVAWALLET EVRARA CLIENT ID";
        public const string SOURCE_CODE = "VIVAWALLET EVRARA SOURCECODE";
        public const string API_ENVIRONMENT = "VIVAWALLET EVRARA API ENVIRONMENT";
        public const string ISV_MODE = "VIVAWALLET EVRARA ISV MODE";
        
        public string TerminalSerialNumber { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string MerchantId { get; set; }
        public string ClientId { get; set; }
        public string SourceCode { get; set; }
        public int ApiEnvironment { get; set; }
        public int ISVMode { get; set; }
    }
    #endregion

    #region SumUp
    public class ConfigOptionsSumUpDto
    {
        /// <summary>
        /// ConfigPostoDto has no property of this type; its four keys pair with three string
        /// properties and the int ApiEnvironment.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            TERMINAL_SERIAL_NUMBER,
            MERCHANT_ID,
            PARING_CODE,
            API_ENVIRONMENT
        };

        public const string TERMINAL_SERIAL_NUMBER = "SUMUP EVRARA TERMINAL";
        public const string MERCHANT_ID = "SUMUP EVRARA MERCHANT ID";
        public const string PARING_CODE = "SUMUP EVRARA PARINGCODE";
        public const string API_ENVIRONMENT = "SUMUP EVRARA API ENVIRONMENT";
        
        public string TerminalSerialNumber { get; set; }
        public string MerchantId { get; set; }
        public string ParingCode { get; set; }
        public int ApiEnvironment { get; set; }
    }
    #endregion

    #region Revolut
    public class ConfigOptionsRevolutDto
    {
        /// <summary>
        /// ConfigPostoDto has no property of this type either, and Sandbox is the only bool among
        /// the option classes.
        /// </summary>
        public static List<string> Keys = new List<string>()
        {
            API_KEY,
            LOCATION_ID,
            TERMINAL_ID,
            SANDBOX,
        };

        public const string API_KEY = "REVOLUT APIKEY";
        public const string LOCATION_ID = "REVOLUT LOCATION ID";
        public const string TERMINAL_ID = "REVOLUT TERMINAL ID";
        public const string SANDBOX = "REVOLUT SANDBOX";

        public string ApiKey { get; set; }
        public string LocationId { get; set; }
        public string TerminalId { get; set; }
        public bool Sandbox { get; set; }
    }
    #endregion
}

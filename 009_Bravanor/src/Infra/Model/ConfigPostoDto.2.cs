/*
 * Typed option sets for payment terminals, grouped by ConfigPostoDto with one nullable property
 * per terminal kind. Each option class pairs string constants naming chave entries of a posto's
 * configuration with typed properties. Each also has a static Keys list of those constants, which
 * fits the chaves argument of GetOpcoesByKeys. Filling the properties from a returned dictionary
 * happens outside these classes. GetTPAModelName is the only behaviour, mapping the numeric TPA
 * model to a name.
 */
using System;
using System.Collections.Generic;
using Bravanor.Commons;
using Bravanor.Model.Database;

namespace Bravanor.Infra.Model
{
    /// <summary>
    /// Every option property is nullable, so readers must check for null before use.
    /// </summary>
    public class ConfigPostoDto
    {
        public ConfigOptionsTPADto? OpTPA { get; set; }
        public ConfigOptionsPaytefDto? OpPaytef { get; set; }
        public ConfigOptionsVivaWalletDto? OpVivaWallet { get; set; }
        public ConfigOptionsPaybyrdDto? OpPaybyrd { get; set; }
        public ConfigOptionsPaymentSenseDto? OpPaymentSense { get; set; }
        public ConfigOptionsComerciaDto? OpComercia { get; set; }
        public ConfigOptionsVerifoneP630Dto? OpVerifoneP630 { get; set; }
        public ConfigOptionsMBConnectDto? OpMBConnect { get; set; }
        public ConfigOptionsVivaWalletEvraRaDto? OpVivaWalletEvraRa { get; set; }
    }

    public class ConfigOptionsTPADto
    {
        public const string PORTA = "PORTA DO TPA";
        public const string VELOCIDADE = "VELOCIDADE DO TPA";
        public const string MODELO = "MODELO DO TPA";
        public const string TICKET = "TICKET EM";
        public int Port { get; set; }
        public int BaudRate { get; set; }
        public int Model { get; set; }
        public int PrintMode { get; set; }

        /// <summary>
        /// Keys holds all four TPA constants, so one GetOpcoesByKeys call can fetch every TPA
        /// setting.
        /// </summary>
        public static List<String> Keys = new List<string>() { PORTA, VELOCIDADE, MODELO, TICKET };

        /// <summary>
        /// Maps the numeric Model to a terminal name; for example, 7 gives VivaWallet and 12 gives
        /// Verifone P630. Codes without a case, such as 0, 1, 5 or anything above 12, throw
        /// EZSHardwareNotFoundException with the code in the message, and no default name is
        /// returned.
        /// </summary>
        public string GetTPAModelName()
        {
            switch (Model)
            {
                case 2:
                    return "Ingenico";
                case 3:
                    return "Verifone_VX";
                case 4:
                    return "myPOS";
                case 6:
                    return "Verifone P400";
                case 7:
                    return "VivaWallet";
                case 8:
                    return "Paybyrd";
                case 9:
                    return "Paytef";
                case 10:
                    return "Comercia";
                case 11:
                    return "Paymentsense";
                case 12:
                    return "Verifone P630";
                default:
                    throw new EZSHardwareNotFoundException($"TPA {Model} not found");
            }
        }
    }

    public class ConfigOptionsPaymentSenseDto
    {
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

        public static List<String> Keys = new List<string>() { HOST, API_KEY, INSTALLER_ID, POS_ID, TERMINAL };
    }

    public class ConfigOptionsPaybyrdDto
    {
        public const string API_KEY = "PAYBYRD APIKEY";
        public const string DEVICE_SERIAL_NUMBER = "PAYBYRD SERIAL NUMBER";
        public string ApiKey { get; set; }
        public string DeviceSerialNumber { get; set; }

        public static List<String> Keys = new List<string>() { API_KEY, DEVICE_SERIAL_NUMBER };
    }

    public class ConfigOptionsVivaWalletDto
    {
        /// <summary>
        /// These keys use underscores where most other terminal keys use spaces, and dictionary
        /// lookups on chave are exact, so the spelling must match the stored values.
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

        public static List<String> Keys = new List<string>() { CLIENT_ID, DEVICE_IP, DEVICE_PORT, CLIENT_SECRET, SOURCE_CODE };
    }

    public class ConfigOptionsPaytefDto
    {
        public const string IP = "PAYTEF IP";
        public string Ip { get; set; }
        /// <summary>
        /// Paytef, Comercia, Verifone P630 and MBConnect each have a single IP property, so each
        /// Keys list holds one entry.
        /// </summary>
        public static List<String> Keys = new List<string>() { IP };
    }

    public class ConfigOptionsComerciaDto
    {
        public const string IP = "COMERCIA IP";
        public string Ip { get; set; }
        public static List<String> Keys = new List<string>() { IP };
    }

    public class ConfigOptionsVerifoneP630Dto
    {
        public const string DEVICE_IP = "VERIFONE P630 IP";
        public string DeviceIp { get; set; }
        public static List<String> Keys = new List<string>() { DEVICE_IP };
    }

    public class ConfigOptionsMBConnectDto
    {
        public const string DEVICE_IP = "MBCONNECT IP";
        public string DeviceIp { get; set; }
        public static List<String> Keys = new List<string>() { DEVICE_IP };
    }

    public class ConfigOptionsVivaWalletEvraRaDto
    {
        public const string TERMINAL_SERIAL_NUMBER = "VIVAWALLET EVRARA TERMINAL";
        public const string API_KEY = "VIVAWALLET EVRARA API KEY";
        public const string API_SECRET = "VIVAWALLET EVRARA API SECRET";
        public const string MERCHANT_ID = "VIVAWALLET EVRARA MERCHANT ID";
        public const string CLIENT_ID = "VIVAWALLET EVRARA CLIENT ID";
        public const string SOURCE_CODE = "VIVAWALLET EVRARA SOURCECODE";
        public const string API_ENVIRONMENT = "VIVAWALLET EVRARA API ENVIRONMENT";
        public string TerminalSerialNumber { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string MerchantId { get; set; }
        public string ClientId { get; set; }
        public string SourceCode { get; set; }
        /// <summary>
        /// ApiEnvironment is an int while stored valor entries are strings, so whoever fills this
        /// class has to convert it.
        /// </summary>
        public int ApiEnvironment { get; set; }
        /// <summary>
        /// Keys holds all seven constants in an order different from their declarations, which does
        /// not affect the IN query of GetOpcoesByKeys.
        /// </summary>
        public static List<String> Keys = new List<string>() { API_KEY, API_SECRET, TERMINAL_SERIAL_NUMBER, MERCHANT_ID, CLIENT_ID, SOURCE_CODE, API_ENVIRONMENT };
    }
}

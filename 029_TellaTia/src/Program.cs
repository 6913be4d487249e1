/*
 * Reads a JSON config, initialises the terminal through TelsaRel, then runs one payment, refund or
 * reconciliation chosen by the second argument. The operation's response replaces the
 * initialisation result and is written as JSON to mpos_response.json in the working directory.
 * That file is deleted first, so a response from an earlier run is never left behind, and nothing
 * is written when initialisation fails.
 */
using System;

namespace TellaTia
{
    class Program
    {
        /**
         * 
         * Arguments:
         *      0: config.json for PedSDK
         *      1: type of operation (payment, refund, reconciliation)
         *      2: amount of operation, in case of payment/refund
         *      3: txid of the original operation, in case of refund
         *      4: date of the original operation, in case of refund
         *      5: recipient id, in case of refund
         */
        public static void Main(string[] args)
        {

            // File.Delete does not throw when the file is absent, so a first run with no earlier
            // response proceeds normally.
            System.IO.File.Delete("mpos_response.json");


            if (args.Length < 2)
            {
                System.Console.WriteLine("Invalid parameters.");
                return;
            }


            String configFile = args[0];
            String operationType = args[1];

            // Newtonsoft fills ConfigInfo's public fields by matching JSON property names; a
            // section absent from the file leaves its field null.
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigInfo>(System.IO.File.ReadAllText(configFile));

            TelsaRel api = new TelsaRel();
            OperationResponse res  = api.Initialize(config);


            if (res.IsSuccess())
            {
                System.Console.WriteLine("Initialized with config from " + configFile +  ": " + res.StatusMessage);

                // An unknown operation type, or too few arguments for payment or refund, leaves
                // res as the successful initialisation result, so "OK" is printed and written to
                // the response file.
                switch (operationType)
                {
                    case "payment":
                        if (args.Length > 2)
                        {
                            // The dot becomes a comma, which the Portuguese culture reads as the
                            // decimal separator, so "12.50" is 12.5 whatever the machine's culture.
                            var operationValue = args[2].Replace(".", ",");
                            System.Console.WriteLine("Starting payment of " + operationValue + " ...");
                            double amount = Double.Parse(operationValue, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"));

                            res = api.Payment(amount, "Pagamento");
                        }
                        else
                        {
                            System.Console.WriteLine("Invalid parameters.");
                        }
                        break;
                        
                    case "refund":
                        // Refund reads indices 0 to 5, so args must hold at least six entries.
                        if (args.Length > 5)
                        {
                            // arguments
                            var operationValue = args[2].Replace(".", ",");
                            var txHash = args[3];
                            var txDate = args[4];
                            var userId = args[5];

                            System.Console.WriteLine("Starting refund of " + operationValue + " for txId " + txHash + "...");
                            // As for payment, the dot becomes a comma before parsing.
                            double amount = Double.Parse(operationValue, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"));

                            res = api.Refund(amount, "Devolução", txHash, txDate, userId);
                        }
                        else
                        {
                            System.Console.WriteLine("Invalid parameters.");
                        }
                        break;
                    case "reconciliation":
                        System.Console.WriteLine("Starting Reconciliation...");
                        // Passing an empty IBAN makes Reconciliation build its request with
                        // MerchantAccount.buildNone.
                        res = api.Reconciliation("");
                        break;
                    default:
                        break;
                }

                System.Console.WriteLine(res.StatusMessage);

                // write the file result
                System.IO.File.WriteAllText("mpos_response.json", Newtonsoft.Json.JsonConvert.SerializeObject(res));
            }
            else
            {
                System.Console.WriteLine("Operation failed.");
            }


            return;
        }



        /**
         * Mark: json structures of config.json
         */

    }
    /// <summary>
    /// Shape of the "credentials" object in config.json; all four values are passed to
    /// PaymentCredentials.create in this order.
    /// </summary>
    public class Credentials
    {
        public int MerchantId;
        public int TerminalId;
        public string MerchantAuthId;
        public string MerchantAuthKey;
    }

    public class DeviceData
    {
        public string DeviceName;
        public string Id;
        public string Brand;
        public string Alias;
        public string Address;
        public int Port;
        /// <summary>
        /// 0 builds a Wi-Fi device from all fields; 1 builds a Bluetooth device from DeviceName and
        /// Id only; any other value makes Initialize return an error.
        /// </summary>
        public int ConnectionType;
    }


    public class ConfigInfo {
        public Credentials credentials;
        public DeviceData device;

        /// <summary>
        /// True selects MPos.createProviderTest, false selects MPos.createProviderLive.
        /// </summary>
        public bool demoMode;
        public int monitor;
    }
}

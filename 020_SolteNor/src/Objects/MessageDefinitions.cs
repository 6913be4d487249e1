/*
 * Builds the colon-separated ASCII command strings for the device, from fixed prefixes for each
 * message type and from methods that insert the current clock, padded cashier, receipt and money
 * fields, till identity, language and Ethernet settings. Some builders wrap the result in the
 * AFMSMTILL header and AFMEND tail, while others return only the body; the Tcp writer sends only
 * strings that contain both markers. Builders with a try block log their own exceptions and return
 * an empty string.
 */
using System;
using SolteNor.Helpers;

namespace SolteNor.Objects
{
    class MessageDefinitions
    {
        #region Message Elements

        /// <summary>
        /// Tcp matches these same two texts, as literals, to frame received data and to decide
        /// which queued strings to send.
        /// </summary>
        internal const string MESSAGE_HEADER = "AFMSMTILL";
        internal const string MESSAGE_TAIL = "AFMEND";
        internal const char MESSAGE_SEPERATOR = ':';

        #endregion Message Elements

        #region Message Types

        /// <summary>
        /// Each prefix starts and ends with the separator, so it can be joined directly to the
        /// fields that follow it.
        /// </summary>
        internal const string TMS = ":T:M:S:";      // handshake from till to Alrator
        internal const string GIN = ":T:M:P:GIN:";  // start new transaction
        internal const string GST = ":T:M:P:GST:";  // suspend transaction
        internal const string GTC = ":T:M:P:GTC:";  // cancel transaction
        internal const string GFW = ":T:M:P:GFW:";  // read weight with tare
        internal const string GCW = ":T:M:P:GCW:";  // clear weight tare
        internal const string GRZ = ":T:M:P:GRZ:";  // reset till totals
        internal const string GOS = ":T:M:P:GOS:";  // cashier sign on - start shift
        internal const string GOE = ":T:M:P:GOE:";  // cashier sign off - end shift
        internal const string TMH = ":T:M:H:1:";    // query device status
        internal const string TM6 = ":T:M:6:Q:";    // request totals since last reset
        internal const string DeviceDiscovery = ":T:M:;:1:";       // autodiscovery request : tss10/smrnet
        internal const string TMG = ":T:M:g:1:";    // autodiscovery request : tss11
        internal const string KEY = ":T:M:P:KEY:";  // send key press from device
        internal const string TM0 = ":T:M:0:1:";    // handshake destination serial response
        internal const string TMi = ":T:M:i:1:99:"; // get device configuration
        internal const string TM5A = ":T:M:5:5:A:";
        internal const string TM5B = ":T:M:5:5:B:"; // load prompt
        internal const string EDD = ":T:M:P:EDD:2:";  // acknowledgement of OA - once for each transaction, transaction number must be in sync

        internal static string GetCommand(string type, int receipt_number = 0, int cashier_number = 0,
            string cash_value_in_pence = "0", string change_value_in_pence = "0")
        {
            string ret = "";
            try
            {
                // Quoted colons keep the separators literal, so the date and time fields are
                // colon-separated.
                var datetime = DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss");
                // PadLeft only widens the text: cashier 42 becomes 00000042, and a number with
                // more than 8 digits is kept whole.
                var cashier = cashier_number.ToString().PadLeft(8, '0');
                var receipt = receipt_number.ToString().PadLeft(8, '0');
                string cash_value;
                // A negative amount keeps a total width of 8 by padding the digits to 7 after the
                // sign, so "-150" becomes "-0000150" while "150" becomes "00000150".
                if (cash_value_in_pence.Contains("-"))
                {
                    cash_value = cash_value_in_pence.Replace("-", "").PadLeft(7, '0');
                    cash_value = "-" + cash_value;
                }
                else cash_value = cash_value_in_pence.PadLeft(8, '0');
                // The type code follows EPO, then come the date and time fields, cashier, receipt,
                // cash, five zero fields, change and fixed trailing fields. The change value is
                // padded to 8 but gets no sign handling, so "-5" becomes "000000-5".
                ret = MESSAGE_HEADER + ":T:M:P:EPO:" + type + ":" + datetime + ":" + cashier + ":" + receipt + ":" + cash_value + ":00000000:00000000:00000000:00000000:00000000:" + change_value_in_pence.ToString().PadLeft(8, '0') + ":01:0:" + MESSAGE_TAIL;
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        internal static string OA_Acknoledgement(string transaction_number)
        {
            // Example: transaction "42" gives ":T:M:@:000042:". No header or tail is added.
            return ":T:M:@:" + transaction_number.PadLeft(6,'0') + ":";
        }

        internal static string SetHandshakeDestination(string destination)
        {
            // The destination text is inserted as given, for example HandshakeDestinations.Serial
            // gives ":T:M:G:232:".
            return ":T:M:G:" + destination + ":";
        }

        internal static string SetDeviceClock()
        {
            string ret = "";
            try
            {
                // No colon follows the 2, so the 14 digits of day, month, year, hour, minute and
                // second run straight on from it.
                ret = ":T:M:1:2" + DateTime.Now.ToString("ddMMyyyyHHmmss") + ":";
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        internal static string SetTillNumber(int till_number, string till_name)
        {
            string ret = "";
            try
            {
                // The number is padded to 6 digits and the name to 20 characters, both directly
                // after the 2: till 7 named Front gives ":T:M:>:2000007Front               :". A
                // longer name is kept whole.
                ret = MESSAGE_HEADER + ":T:M:>:2" + till_number.ToString().PadLeft(6, '0') + till_name.PadRight(20, ' ') + ":" + MESSAGE_TAIL;
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        internal static string SetTillLanguage(string language_code)
        {
            string ret = "";
            try
            {
                // The language code is inserted unpadded between colons inside the header and
                // tail.
                ret = MESSAGE_HEADER + ":T:M:2:" + language_code + ":" + MESSAGE_TAIL;
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        public static string SetPhysicalCells(int total, int coins)
        {
            string ret = "";
            try
            {
                // Unlike the other bodies, this one has no leading colon, and a literal 0 is
                // placed before coins: total 12 and coins 6 give "T:M:t:2:12:06:06:00000:".
                ret = "T:M:t:2:" + total.ToString() + ":0" + coins.ToString() + ":06:00000:";
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        public static string SetSTA(int enabled)
        {
            string ret = "";
            try
            {
                // The enabled value is written in decimal, so 1 gives ":T:M:4:3:2:1:".
                ret = ":T:M:4:3:2:" + enabled.ToString() + ":";
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        public static string SetEthernetMode(bool dhcp, bool auto_announce, string static_ip = "",
            int port = 0, string subnet = "", string gateway = "")
        {
            string ret = "";
            try
            {
                // An empty argument falls back to its DeviceConfiguration value, and port 0 takes
                // the default port.
                static_ip = static_ip == "" ? DeviceConfiguration.IPaddress : static_ip;
                port = port == 0 ? DeviceConfiguration.DefaultTCPIpPort : port;
                subnet = subnet == "" ? DeviceConfiguration.SubnetMask : subnet;
                gateway = gateway == "" ? DeviceConfiguration.Gateway : gateway;

                ret += ":"; // message header
                ret += "T"; // T:
                ret += ":";
                ret += "M"; // M:
                ret += ":";
                ret += "G"; // G:
                ret += ":";
                ret += HandshakeDestinations.Ethernet;
                ret += ":";
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
                ret += Convert.ToInt32(dhcp);
                ret += ":";
                ret += Convert.ToInt32(auto_announce);
                ret += ":";
                ret += FormatIPaddress(static_ip);
                ret += ":";
                ret += (port == 0 ? DeviceConfiguration.DefaultTCPIpPort : port).ToString();
                ret += ":";
                ret += FormatIPaddress(subnet);
                ret += ":";
                ret += FormatIPaddress(gateway);
                ret += ":"; // message tail
                return ret;
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
                return "";
            }
        }

        private static string FormatIPaddress(string ip)
        {
            string ret = "";
            try
            {
                if (ip != "")
                {
                    // An empty address, or one without a dot, gives an empty field. Fewer than
                    // four parts or a non-numeric octet throws inside the try, which logs the
                    // error and returns an empty field.
                    if (ip.Contains('.'.ToString()))
                    {
                        var ip_octets = ip.Split('.');
                        ret = String.Format("{0:d3}.{1:d3}.{2:d3}.{3:d3}", Convert.ToInt32(ip_octets[0]), Convert.ToInt32(ip_octets[1]), Convert.ToInt32(ip_octets[2]), Convert.ToInt32(ip_octets[3]));
                    }
                }
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        internal static string StartShift(int cashier_number)
        {
            string ret = "";
            try
            {
                // The cashier is padded to 8 digits after the colon-separated date and time, so
                // cashier 5 gives 00000005.
                ret = GOS + DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss") + ":" + cashier_number.ToString().PadLeft(8, '0') + ":";
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        internal static string EndShift()
        {
            string ret = "";
            try
            {
                // Only the colon-separated date and time follow the sign-off prefix.
                ret = GOE + DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss") + ":";
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
            return ret;
        }

        #endregion Message Types

        #region Message Structures
        internal class PrmMessage
        {
            internal string[] Prompts { get; set; }
            internal string[] Keys { get; set; }
        }
        #endregion Message Structures

        #region Standard Message Data
        internal static class AvailableKeys
        {
            internal const string CANCEL = "0";
            internal const string CONFIRM = "1";
            internal const string BULKDEPOSIT = "2";
        }

        internal static class HandshakeDestinations
        {
            /// <summary>
            /// These codes are sent as text in the G command, and SetEthernetMode always uses the
            /// Ethernet code.
            /// </summary>
            internal const string Serial = "232";
            internal const string Ethernet = "250";
        }

        internal static class TransactionTypes
        {
            internal const string Calibration = "CA";
            internal const string Reset = "RZ";
            internal const string CashSale = "SA";
            internal const string Refund = "SA";
            internal const string Cashlift = "CL";
            internal const string AddChange = "CH";
        }
        #endregion
    }
}

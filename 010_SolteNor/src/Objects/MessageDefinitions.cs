/*
 * Builds the text commands exchanged with the device. A complete frame starts with MESSAGE_HEADER
 * and ends with MESSAGE_TAIL. GetCommand, SetTillNumber and SetTillLanguage return whole frames.
 * The other builders return only the colon-separated body, which must be wrapped before sending,
 * because the TCP writer sends only text containing both markers; AcknoledgeTransaction in
 * QuadaNor wraps OA_Acknoledgement this way. Numeric fields are zero-padded to fixed widths, dates
 * come from the local clock, and a builder that hits an exception logs it and returns an empty
 * string.
 */
using System;
using SolteNor.Helpers;

namespace SolteNor.Objects
{
    internal class MessageDefinitions
    {
        //Header and Tail are always the same for all messages
        internal const string MESSAGE_HEADER = "AFMSMTILL";
        /// <summary>
        /// Tcp finds frames in the received stream by the first header and the first tail, so a
        /// body that contains either text is cut at that point.
        /// </summary>
        internal const string MESSAGE_TAIL = "AFMEND";
        internal const char MESSAGE_SEPERATOR = ':';

        internal const string TMS = ":T:M:S:";                 //TRANSACTION COMPLETE
        internal const string GIN = ":T:M:P:GIN:";             //GENERIC INPUT
        internal const string GST = ":T:M:P:GST:";             //GENERIC SELECTION
        internal const string GTC = ":T:M:P:GTC:";             //GENERIC TIME / CURRENCY
        internal const string GFW = ":T:M:P:GFW:";             //GENERIC FREE TEXT
        internal const string GCW = ":T:M:P:GCW:";             //GENERIC COUNT WITHIN RANGE
        internal const string GRZ = ":T:M:P:GRZ:";             //RESET
        internal const string GOS = ":T:M:P:GOS:";             //START SHIFT
        internal const string GOE = ":T:M:P:GOE:";             //END SHIFT
        internal const string TMH = ":T:M:H:1:";               //PAYIN COMPLETE MESSAGE.
        internal const string TM6Q = ":T:M:6:Q:";              //TRANSACTION IN PROGRESS
        internal const string DeviceDiscovery = ":T:M:;:1:";   //DEVICE DISCOVERY
        internal const string TMG = ":T:M:g:1:";               //ANNOUNCE HANDSHAKE
        internal const string KEY = ":T:M:P:KEY:";             //ANNOUNCE KEYPAD CHARACTER FROM DEVICE.
        internal const string TM0 = ":T:M:0:1:";               //ANNOUNCE DEVICE DETAILS FROM DEVICE.
        internal const string TMi = ":T:M:i:1:99:";            //STATUS REQUEST.
        internal const string TM5A = ":T:M:5:5:A:";            //COMPLETE AUDIT PAGE
        internal const string TM5B = ":T:M:5:5:B:";            //COMPLETE AUDIT PAGE
        internal const string EDD = ":T:M:P:EDD:2:";           //ENTER NUMBER OF DAYS FOR REPORTS

        /// <summary>
        /// Builds a complete EPO frame with these fields in order: type, timestamp, cashier,
        /// receipt, cash value, five zero fields, change, then the fixed ":01:0:". For type "SA",
        /// cashier 3, receipt 12, cash "150" and change "0", the fields read SA, the timestamp,
        /// 00000003, 00000012, 00000150, five 00000000 fields, then 00000000.
        /// </summary>
        internal static string GetCommand(string type, int receipt_number = 0, int cashier_number = 0, string cash_value_in_pence = "0", string change_value_in_pence = "0")
        {
            string command = "";
            try
            {
                // The quoted colons split the timestamp into six colon-separated fields: day,
                // month, four-digit year, 24-hour hour, minute and second.
                string _date = System.DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss");
                string _cashier_number = cashier_number.ToString().PadLeft(8, '0');
                string _receipt_number = receipt_number.ToString().PadLeft(8, '0');
                string _cash_value = "";
                // A negative value still fills eight characters: "-150" becomes "0000150" and then
                // "-0000150". PadLeft never shortens, so longer values pass through at full width.
                if (cash_value_in_pence.Contains("-"))
                {
                    _cash_value = cash_value_in_pence.Replace("-", "").PadLeft(7, '0');
                    _cash_value = "-" + _cash_value;
                }
                else
                {
                    _cash_value = cash_value_in_pence.PadLeft(8, '0');
                }

                // The header is joined directly to ":T:M:P:EPO:", so every frame begins
                // "AFMSMTILL:T:M:P:EPO:".
                command = MESSAGE_HEADER + ":T:M:P:EPO:" + type + ":" + _date + ":" + _cashier_number + ":" + _receipt_number + ":" + _cash_value + ":00000000:00000000:00000000:00000000:00000000:" + change_value_in_pence.ToString().PadLeft(8, '0') + ":01:0:" + MESSAGE_TAIL;
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        //Acknoledgement to say that current transaction is complete and lodgement data accepted
        internal static string OA_Acknoledgement(string transaction_number)
        {
            // Transaction "42" returns ":T:M:@:000042:", with no header or tail.
            return ":T" + MESSAGE_SEPERATOR + "M" + MESSAGE_SEPERATOR + "@" + MESSAGE_SEPERATOR + transaction_number.PadLeft(6, '0') + MESSAGE_SEPERATOR;
        }

        internal class PrmMessage
        {
            internal string[] Prompts { get; set; }
            internal string[] Keys { get; set; }
        }

        internal static class AvailableKeys
        {
            internal const string CANCEL = "0";
            internal const string CONFIRM = "1";
            internal const string BULKDEPOSIT = "2";
        }
        /// <summary>
        /// Values for the destination field of SetHandshakeDestination; SetEthernetMode writes the
        /// Ethernet value as a literal.
        /// </summary>
        internal static class HandshakeDestinations
        {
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

        internal static string SetHandshakeDestination(string destination)
        {
            // With HandshakeDestinations.Serial this returns ":T:M:G:232:".
            return ":T" + MESSAGE_SEPERATOR + "M" + MESSAGE_SEPERATOR + "G" + MESSAGE_SEPERATOR + destination + MESSAGE_SEPERATOR;
        }

        internal static string SetDeviceClock()
        {
            string command = "";
            try
            {
                // The "2" is joined straight to the 14-digit ddMMyyyyHHmmss timestamp, giving one
                // 15-character field.
                command = ":T" + MESSAGE_SEPERATOR + "M" + MESSAGE_SEPERATOR + "1" + MESSAGE_SEPERATOR + "2" + System.DateTime.Now.ToString("ddMMyyyyHHmmss") + MESSAGE_SEPERATOR;
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        internal static string SetTillNumber(int till_number, string till_name)
        {
            string command = "";
            try
            {
                // Till 7 named "Front" gives "AFMSMTILL:T:M:>:2000007Front", then fifteen spaces,
                // then ":AFMEND". The number is padded to six digits and the name to twenty
                // characters, and neither is shortened when longer.
                command = "AFMSMTILL:T:M:>:2" + till_number.ToString().PadLeft(6, '0') + till_name.PadRight(20, ' ') + ":AFMEND";
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        internal static string SetTillLanguage(string language_code)
        {
            string command = "";
            try
            {
                // Code "1" gives "AFMSMTILL:T:M:2:1:AFMEND".
                command = "AFMSMTILL" + MESSAGE_SEPERATOR + "T" + MESSAGE_SEPERATOR + "M" + MESSAGE_SEPERATOR + "2" + MESSAGE_SEPERATOR + language_code + MESSAGE_SEPERATOR + MESSAGE_TAIL;
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        public static string SetPhysicalCells(int total, int coins)
        {
            string command = "";
            try
            {
                // Total 15 with 8 coins gives "T:M:t:2:15:08:06:00000:". The coin count gets a
                // literal leading 0 rather than padding, so 12 coins give "012".
                command = "T:M:t:2:" + total.ToString() + ":0" + coins.ToString() + ":06:00000:";
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        /*
         * 0 = OFF
         * 1 = ON
         */
        public static string SetSTA(int enabled)
        {
            string command = "";
            try
            {
                // Enabled 1 gives ":T:M:4:3:2:1:". The integer is written as given, with no range
                // check.
                command = MESSAGE_SEPERATOR + "T" + MESSAGE_SEPERATOR + "M" + MESSAGE_SEPERATOR + "4" + MESSAGE_SEPERATOR + "3" + MESSAGE_SEPERATOR + "2" + MESSAGE_SEPERATOR + enabled.ToString() + MESSAGE_SEPERATOR;
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        public static string SetEthernetMode(bool dhcp, bool auto_announce, string static_ip = "", int port = 0, string subnet = "", string gateway = "")
        {
            string command = "";
            try
            {
                // Empty strings and a zero port fall back to DeviceConfiguration values before
                // anything is formatted.
                static_ip = static_ip == "" ? DeviceConfiguration.IPaddress : static_ip;
                port = port == 0 ? DeviceConfiguration.DefaultTCPIpPort : port;
                subnet = subnet == "" ? DeviceConfiguration.SubnetMask : subnet;
                gateway = gateway == "" ? DeviceConfiguration.Gateway : gateway;

                command += ":";
                //Command to be sent:
                command += "T:M:G:";
                //  Destination. Use 232 for the serial port, 250 for Ethernet.
                command += "250";
                command += ":";
                //  DHCP. Use 0 for manual IP address, otherwise DHCP will be used.
                command += Convert.ToInt32(dhcp).ToString();
                command += ":";
                //  AA. Flag to determine if the device should announce start up. Use 0 for off, 1 for on.
                command += Convert.ToInt32(auto_announce).ToString();
                // Each address below goes through FormatIPaddress, which yields an empty field
                // instead of throwing when the address is malformed.
                command += ":";
                //  IP address, 0 padded.
                command += FormatIPaddress(static_ip);
                command += ":";
                //  IO port.
                command += (port == 0 ? DeviceConfiguration.DefaultTCPIpPort : port).ToString();
                command += ":";
                //  Subnet mask, 0 padded.
                command += FormatIPaddress(subnet);
                command += ":";
                //  Default gateway, 0 padded.
                command += FormatIPaddress(gateway);
                command += ":";
                return command;
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
                return "";
            }
        }

        private static string FormatIPaddress(string ip)
        {
            string formatted_ip = "";
            try
            {
                // Input without a dot returns an empty string. Otherwise each of the first four
                // parts becomes a three-digit group, so part 7 becomes 007.
                if (ip != "" && ip.Contains('.'.ToString()))
                {
                    string[] split_string;
                    split_string = ip.Split('.');
                    // Fewer than four parts, or a part that is not a number, throws; the error is
                    // logged and the result stays empty. Parts after the fourth are ignored, and
                    // values above 999 keep their full width.
                    formatted_ip = (Convert.ToInt32(split_string[0]).ToString("d3") + "." + Convert.ToInt32(split_string[1]).ToString("d3") + "." + Convert.ToInt32(split_string[2]).ToString("d3") + "." + Convert.ToInt32(split_string[3]).ToString("d3"));
                }
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return formatted_ip;
        }

        internal static string StartShift(int cashier_number)
        {
            string command = "";
            try
            {
                // The GOS body, then the six timestamp fields, then the cashier padded to eight
                // digits, so cashier 42 gives 00000042. No header or tail is added.
                command = MessageDefinitions.GOS + System.DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss") + ":" + cashier_number.ToString().PadLeft(8, '0') + ":";
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }

        internal static string EndShift()
        {
            string command = "";
            try
            {
                // Same timestamp layout as StartShift, without a cashier field.
                command = MessageDefinitions.GOE + System.DateTime.Now.ToString("dd':'MM':'yyyy':'HH':'mm':'ss") + ":";
            }
            catch (System.Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return command;
        }
    }
}

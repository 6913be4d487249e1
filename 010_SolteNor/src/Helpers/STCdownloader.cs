/*
 * Turns a configuration file into text commands for the device, posts them on the device message
 * queue, and tracks which replies have come back. Download converts a non-XML file with an
 * external converter and deserializes the XML into a configuration object. It then builds request
 * and expected-reply pairs with the formatter methods, stores them in stc_pending and posts every
 * request at once. Each device message later reaches ConfirmUpdate through DeviceMessage;
 * ConfirmUpdate removes the first pending command whose reply text appears in the message and
 * raises progress, and raises completion once none remain. Most formatters build fixed-width
 * fields by splitting comma-separated settings and padding each item.
 */
using System.Globalization;
using SolteNor.Objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Xml.Serialization;


namespace SolteNor.Helpers
{
    public static class STCdownloader
    {
        private const string STC2XML_APP = "STC2XML.exe";
        private const string STC_FILE_EXT = ".stc";
        /// <summary>
        /// Checked with a case-sensitive Contains, so the extension may appear anywhere in the
        /// name.
        /// </summary>
        private const string STC_XML_FILE_EXT = ".xml";


        /// <summary>
        /// Started fires once before posting, Progress once per confirmed command, and Completed
        /// with 0 when nothing is left; all are raised with a null sender.
        /// </summary>
        public static event EventHandler STCDownload_Started;
        public static event EventHandler STCDownload_Progress;
        public static event EventHandler<int> STCDownload_Completed;

        // The commands of the download under way, ticked off by ConfirmUpdate as the device replies.
        private static List<STCcommand> stc_pending;


        /// <summary>
        /// Downloads a complete STC confifuration file (STC or XML)
        /// </summary>
        /// <param name="fname"></param>
        public static void Download(string fname)
        {
            // When reading fails, SerialiseSTCfile returns a default-constructed configuration, so
            // the formatters below still run on it.
            AlraTorConfiguration stc = SerialiseSTCfile(fname);
            List<STCcommand> stc_commands = PrepSTCcommands(stc);
            // Stored before any request is posted, so a reply to an early request can already be
            // matched.
            stc_pending = stc_commands;

            SendSTCcommands(stc_commands);
        }

        /// <summary>
        /// Each device message goes to ConfirmUpdate while a download is under way; the download
        /// ends with its last confirmed command.
        /// </summary>
        internal static void DeviceMessage(string device_message)
        {
            if (stc_pending != null && ConfirmUpdate(stc_pending, device_message) > 0 && stc_pending.Count == 0)
                stc_pending = null;
        }

        /// <summary>
        /// Converts a STC> file into an XML Object
        /// </summary>
        /// <param name="fname"></param>
        /// <returns></returns>
        private static AlraTorConfiguration SerialiseSTCfile(string fname)
        {
            AlraTorConfiguration stc = new AlraTorConfiguration();

            // A name without ".xml" goes through the converter, and the result is expected at the
            // same name plus ".xml", for example "till.stc" becomes "till.stc.xml". The converter
            // swallows its own errors, so the suffix is added even when it fails.
            if (!fname.Contains(STC_XML_FILE_EXT))
            {
                try
                {
                    RunSTC2XMLConverter(fname);
                    fname = fname + STC_XML_FILE_EXT;
                }
                catch (Exception)
                {
                  
                }
            }
            // Any failure to open or deserialize the file returns the default-constructed object
            // instead of throwing.
            try
            {
                TextReader xml_stc = new StreamReader(fname);
                XmlSerializer deserializer = new XmlSerializer(typeof(AlraTorConfiguration));
                stc = (AlraTorConfiguration)deserializer.Deserialize(xml_stc);

                return stc;
            }
            catch(Exception)
            {
                return stc;
            }
        }

        /// <summary>
        /// Prepares the commands and expected replies
        /// </summary>
        /// <param name="xml_stc"> SolteNor.Objects.AlratorConfiguration </param>
        /// <returns></returns>
        private static List<STCcommand> PrepSTCcommands(AlraTorConfiguration xml_stc)
        {

            List<STCcommand> stc_commands= new List<STCcommand>();

            if  (xml_stc != null)
            {
                stc_commands.Add(new STCcommand  { Request = StoreDetails(xml_stc), Reply ="T:A:H:2" });
                stc_commands.Add(new STCcommand { Request = TillNameNumber(xml_stc), Reply = "T:A:>:2"});
                stc_commands.Add(new STCcommand{ Request = CurrencyLanguage(xml_stc), Reply = "T:M:g:"});
                stc_commands.Add(new STCcommand { Request = CurrencyChar(xml_stc), Reply = "T:A:j:2" });
                stc_commands.Add(new STCcommand { Request = WeighingConfig(xml_stc), Reply ="T:A:4:2"});  
                stc_commands.Add(new STCcommand  { Request = CalibrationWeights(xml_stc), Reply = "T:A:U:2995"});
                stc_commands.Add(new STCcommand { Request = GramWeights(xml_stc), Reply = "T:A:U:2993"});
                stc_commands.Add(new STCcommand { Request = CupWeights(xml_stc), Reply = "T:A:U:2991"});
                stc_commands.Add(new STCcommand { Request = ConfidenceThresholds(xml_stc), Reply ="T:A:T:2991"});
                stc_commands.Add(new STCcommand { Request =EDDConfig(xml_stc), Reply ="T:A:9:"});
                stc_commands.Add(new STCcommand { Request = HandshakeDestination(xml_stc), Reply ="T:M:G:"});
                stc_commands.Add(new STCcommand  { Request = IPAddress(xml_stc), Reply = ""});
                stc_commands.Add(new STCcommand { Request = MaxAllowed(xml_stc), Reply = "T:A:W:"});
                stc_commands.Add(new STCcommand  { Request = NetworkAdapter(xml_stc), Reply = "T:M:P:INF:"});
                stc_commands.Add(new STCcommand { Request = OptimumConfig(xml_stc), Reply ="T:A:I"});
                stc_commands.Add(new STCcommand  { Request = RejectPercentage(xml_stc), Reply = "T:A:]:"});
                                
                // Adds 15 denomination entries, indexes 0 to 14, padded to two digits; i = 3 gives
                // a request starting "T:M:i:2:03:" and an expected reply "T:A:i:2:03:". Each
                // Currency_ list must have at least 15 items, or DenominationConfig throws out of
                // Download.
                for (int i = 0; i < 15; i++)
                {
                    string denom_command = DenominationConfig(xml_stc, i);
                    stc_commands.Add(new STCcommand  {Request = denom_command, Reply ="T:A:i:2:" + i.ToString().PadLeft(2,'0') + ":" });
                }
            }
            return stc_commands;
        }


        /// <summary>
        /// Posts each request to the device queue
        /// </summary>
        /// <param name="stc_commands"></param>
        private static void SendSTCcommands(List<STCcommand> stc_commands)
        {
            STCDownload_Started?.Invoke(null, null);
 
            foreach (STCcommand cmd in stc_commands)
            {
                // Each request is wrapped between "AFMSMTILL:" and "AFMEND". All are posted
                // without waiting, and confirmation comes later through DeviceMessage.
                MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:" + cmd.Request.ToString() +  "AFMEND");
            }
 

        }

        /// <summary>
        /// Runs locally STC2XML.exe app to create an XML file from the STC
        /// </summary>
        /// <param name="fname"></param>
        private static void RunSTC2XMLConverter(string fname)
        {
            // Runs only for a non-empty name containing ".stc" in any case. It passes the name and
            // the current directory joined with it, then waits up to 300000 ms (5 minutes) before
            // returning whether or not the converter finished. Start failures are swallowed.
            if (fname.Length > 0 && fname.ToLower().Contains(STC_FILE_EXT))
            {
                try
                {
                    Process stc2xml = new Process();
                    stc2xml.StartInfo.FileName = STC2XML_APP;
                    stc2xml.StartInfo.ArgumentList.Add(fname);
                    stc2xml.StartInfo.ArgumentList.Add(System.Environment.CurrentDirectory + "\\" + fname);
                    stc2xml.StartInfo.ErrorDialog = true;
                    stc2xml.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    stc2xml.Start();
                    stc2xml.WaitForExit(300000);

                }
                catch(Exception)
                {
 
                }
            }      
        }

        /// <summary>
        /// Checks returns from Clock and see if they all been completed, return a count of what is left
        /// </summary>
        /// <param name="stc_commands"></param>
        /// <param name="device_message"></param>
        /// <returns></returns>
        private static int ConfirmUpdate(List<STCcommand> stc_commands, string device_message)
        {
            // Removes at most one command per message, the first in list order whose Reply is
            // contained in it, and returns 1 for a match or 0 otherwise.
            int success = 0;

            //Find and remove matching command from list
            if ((stc_commands != null) && (stc_commands.Count() > 0))
            {
                Logging.Write("+++ received " + device_message);
                foreach (STCcommand cmd in stc_commands)
                {
                    if (device_message.Contains(cmd.Reply))
                    {
                        Logging.Write("+++ match found, removed " + cmd.Reply);

                       
                        // Removing inside the foreach is only valid because of the break right
                        // after; continuing to enumerate a modified List throws
                        // InvalidOperationException.
                        stc_commands.Remove(cmd);
                        success++;
                        STCDownload_Progress?.Invoke(null, null);
                        break;           
                    }
                }            
            }

            int operationsRemaining = UpdatesRemaining(stc_commands);

            // Raised with 0 whenever the list is null or empty after matching. DeviceMessage then
            // drops the list, so a download completes once.
            if (operationsRemaining == 0)
            {
                STCDownload_Completed?.Invoke(null, operationsRemaining);
            }

            return success;
        }

        /// <summary>
        /// Gets the remaining updates count and the remaining updates requests
        /// </summary>
        /// <param name="stc_commands"></param>
        /// <returns></returns>
        private static int UpdatesRemaining(List<STCcommand> stc_commands)
        {
            int updates= 0;

            if (stc_commands != null)
            {
                updates = stc_commands.Count();
                Logging.Write("Count " + updates.ToString());
                foreach (STCcommand cmd in stc_commands)
                {               
                    Logging.Write("+++ Remaining " + cmd.Reply);    
                }

            }

            return updates;
        }

        /// <summary>
        /// Fixed-width layout: name right-padded to 15, branch zero-padded to 6 (42 becomes
        /// "000042"), and three address lines right-padded to 20 each. Padding never truncates, so
        /// a longer value shifts every later field.
        /// </summary>
        public static string StoreDetails(AlraTorConfiguration stc)
        {
            string stc_cmd;

            stc_cmd = "T:M:H:2" + stc.StoreName.ToString().PadRight(15,' ') + stc.StoreBranch.ToString().PadLeft(6,'0') + stc.StoreAddress1.ToString().PadRight(20,' ') + stc.StoreAddress2.ToString().PadRight(20,' ') + stc.StoreAddress3.ToString().PadRight(20,' ') + ":";
            return stc_cmd;
        }
    
        /// <summary>
        /// Colon-separated rather than fixed-width: currency, display size, language and till type.
        /// </summary>
        public static string CurrencyLanguage(AlraTorConfiguration stc)
        {
            string stc_cmd;

            stc_cmd = "T:M:g:2:" + stc.TillCurrency.ToString()  + ":" + stc.DisplaySize.ToString() + ":" + stc.Language.ToString() + ":" + stc.TillType.ToString() + ":";
            return stc_cmd;
        }

        public static string CurrencyChar (AlraTorConfiguration stc)
        {
            string stc_cmd;

            stc_cmd = "T:M:j:2:" + stc.PoundCharDisplay + ":" + stc.PoundCharPrinted + ":" ;
            return stc_cmd;
        }
  
        /// <summary>
        /// Channel and Cup lose their commas ("1,2,3" becomes "123"). Gains are padded to 3 digits
        /// ("5" becomes "005"), while reject and trimming thresholds are padded to 2. Each boolean
        /// setting becomes a single 1 or 0.
        /// </summary>
        public static string WeighingConfig(AlraTorConfiguration stc)
        {
            string stc_cmd;
            string[] array;
           
            stc_cmd = "T:M:4:2";
            stc_cmd += stc.Channel.Replace(",", string.Empty);
            stc_cmd += stc.Cup.Replace(",", string.Empty);

            array = stc.Gain.Split(',');
            foreach(string gain in array)
            {
                stc_cmd += gain.PadLeft(3, '0');
            }

            stc_cmd += stc.ControlReads.ToString();
            stc_cmd += stc.CalibrationReads.ToString();
            stc_cmd += stc.CoinReads.ToString();
            stc_cmd += stc.NoteReads.ToString();
            stc_cmd += stc.LiftReads.ToString();

            array = stc.RejectThreshold.Split(',');
            foreach (string reject in array)
            {
                stc_cmd += reject.PadLeft(2, '0');
            }

            stc_cmd += stc.TillDenominations.ToString();

            array = stc.TrimmingThreshold.Split(',');
            foreach (string trim in array)
            {
                stc_cmd += trim.PadLeft(2, '0');
            }

            stc_cmd += stc.CheckAndTrimThreshold.ToString();
            stc_cmd += stc.TrimAndTrimThreshold.ToString();
            stc_cmd += (stc.TrimmingDelay.ToString()).PadLeft(3, '0');
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.LiftCoin)).ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.TillBackDoor)).ToString();
            // A literal 0 always fills this position between TillBackDoor and DiscrepancyRetries.
            stc_cmd += "0";
            stc_cmd += stc.DiscrepancyRetries.ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.EnterAtEndShift)).ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.AutoEndDayFromEPOS)).ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.AutoEndShiftFromEPOS)).ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.AutoStartShiftAfterEndShift)).ToString();
            stc_cmd += stc.TimeOutSeconds.ToString().PadLeft(3, '0');
            stc_cmd += stc.AllowedKeyPadFunctions.ToString().PadLeft(8, '0');
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.AutoCreditFromEPOS)).ToString();
            stc_cmd += Convert.ToInt32(Convert.ToBoolean(stc.AutoDebitFromEPOS)).ToString();
            stc_cmd += ":";

            return stc_cmd;                     
        }

        /// <summary>
        /// Each calibration weight is zero-padded to 12 characters, so "500" becomes
        /// "000000000500", after the 2995 sub-code.
        /// </summary>
        public static string CalibrationWeights(AlraTorConfiguration stc)
        {
            string stc_cmd ="";
            string[] array;

            array = stc.CalibrationWeight.Split(',');
            foreach (string weight in array)
            {
                stc_cmd += weight.ToString().PadLeft(12, '0');
            }


            return "T:M:U:2995" + stc_cmd + ":";
        }

        public static string GramWeights(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            string[] array;

            array = stc.GramWeight.Split(',');
            foreach (string weight in array)
            {
                // The weights are read and sent with a decimal point, whatever the current culture. The
                // format gives 7 integer and 4 decimal digits, so 12.5 becomes "0000012.5000".
                Logging.Write(float.Parse(weight, CultureInfo.InvariantCulture).ToString("0000000.0000", CultureInfo.InvariantCulture));
                stc_cmd += float.Parse(weight, CultureInfo.InvariantCulture).ToString("0000000.0000", CultureInfo.InvariantCulture);
            }


            return "T:M:U:2993" + stc_cmd + ":";
        }

        /// <summary>
        /// Same 12-character padding as CalibrationWeights, but under the 2991 sub-code.
        /// </summary>
        public static string CupWeights(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            string[] array;

            array = stc.CupWeight.Split(',');
            foreach (string weight in array)
            {
                stc_cmd += weight.ToString().PadLeft(12, '0');
            }


            return "T:M:U:2991" + stc_cmd + ":";
        }

        /// <summary>
        /// Concatenates three lists of 3-digit values, then note factors padded to 6 characters,
        /// then lift weights unpadded. A note factor of "0" is first turned into "0.0", so it
        /// becomes "0000.0", and "1.25" becomes "001.25".
        /// </summary>
        public static string ConfidenceThresholds (AlraTorConfiguration stc)
        {
            string MaxConfidence = "";
            string MinConfidence = "";
            string MaxMovement = "";
            string NoteFactor = "";
            string LiftWeight = "";
            
            string[] array;

            array = stc.MaxConfidence.Split(',');
            foreach (string weight in array)
            {
                MaxConfidence += weight.ToString().PadLeft(3, '0');
            }

            array = stc.MinConfidence.Split(',');
            foreach (string weight in array)
            {
                MinConfidence += weight.ToString().PadLeft(3, '0');
            }

            array = stc.MaxMovement.Split(',');
            foreach (string weight in array)
            {
                MaxMovement += weight.ToString().PadLeft(3, '0');
            }

            array = stc.NoteFactor.Split(',');
            foreach (string note in array)
            {
                string n = (note == "0") ? "0.0" : note;
                NoteFactor += n.ToString().PadLeft(6, '0');
            }

            array = stc.LiftWeight.Split(',');
            foreach (string weight in array)
            {
              LiftWeight+= weight.ToString();
            }


            string stc_cmd = "T:M:T:299" + MaxConfidence + MinConfidence + MaxMovement + NoteFactor + LiftWeight + ":";

            return stc_cmd;
           
        }

   


        /// <summary>
        /// After AlertTrigger comes AlertPrint as is, then single 0/1 digits for LocalPrinter,
        /// LocalKeypad, LocalLCD, PrintSuspect and DoEndDay, then the end-of-day time.
        /// </summary>
        public static string EDDConfig(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            // AlertTrigger is padded to 4, EndDayHour and EndDayMinute to 2 each, so 9 and 5 give
            // "0905".
            stc_cmd = "T:M:9:2" + stc.AlertTrigger.ToString().PadLeft(4, '0') + stc.AlertPrint.ToString() + Convert.ToInt32(Convert.ToBoolean(stc.LocalPrinter)).ToString() + Convert.ToInt32(Convert.ToBoolean(stc.LocalKeypad)).ToString() + Convert.ToInt32(Convert.ToBoolean(stc.LocalLCD)).ToString() + Convert.ToInt32(Convert.ToBoolean(stc.PrintSuspect)).ToString() + Convert.ToInt32(Convert.ToBoolean(stc.DoEndDay)).ToString() + stc.EndDayHour.ToString().PadLeft(2, '0') + stc.EndDayMinute.ToString().PadLeft(2, '0') + ":";

            return stc_cmd;
        }

        /// <summary>
        /// The two values are joined with no separator, so the device must know their widths.
        /// </summary>
        public static string HandshakeDestination (AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            stc_cmd = "T:M:G:2" + stc.HandShakeDestination.ToString() + stc.EPOSDataSource.ToString() + ":";

            return stc_cmd;
        }

        public static string IPAddress(AlraTorConfiguration stc)
        {
            string stc_cmd = "";

            string new_ip = (stc.IP_Address.Contains("255.255.")) ? "192.168.0.83" : stc.IP_Address; //Certain tills respond with nonsenses Stcs so using an overridden IP address
            

            // Fields are address, subnet and gateway, separated by colons; the override matches
            // "255.255." anywhere in the address text.
            stc_cmd = "T:M:0:2:" + new_ip  + ":"  + stc.IP_Subnet + ":" + stc.IP_Gateway + ":";

            return stc_cmd;
        }


        /// <summary>
        /// Each value is zero-padded to 3 digits under the 299 sub-code, so "5,40" gives
        /// "T:M:W:299005040:".
        /// </summary>
        public static string MaxAllowed(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            string[] array;

            array = stc.MaxAllowed.Split(',');
            foreach (string weight in array)
            {
                stc_cmd += weight.ToString().PadLeft(3, '0');
            }

            stc_cmd = "T:M:W:299" + stc_cmd + ":";

            return stc_cmd;
        }

        /// <summary>
        /// Only the exact strings "true" or "1" give 1; "True" or anything else gives 0.
        /// </summary>
        public static string NetworkAdapter(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            stc_cmd = "T:M:f:";
            string network = ((stc.NetworkEnabled == "true") || (stc.NetworkEnabled == "1")) ? "1" : "0";
            stc_cmd += network + ":";

            return stc_cmd;
        }

        /// <summary>
        /// Each optimum number is padded to 2 digits, then MaximumNoteValue to 6; "5,10" with 2000
        /// gives "T:M:I:20510002000:".
        /// </summary>
        public static string OptimumConfig(AlraTorConfiguration stc)
        {
            string stc_cmd = "" ;
            string[] array;

            array = stc.OptimumNumber.Split(',');


            foreach (string weight in array)
            {
                stc_cmd += weight.ToString().PadLeft(2, '0');
            }

            stc_cmd = "T:M:I:2" + stc_cmd + stc.MaximumNoteValue.ToString().PadLeft(6, '0') + ":"; 

            return stc_cmd;
        }

        /// <summary>
        /// Each percentage is zero-padded to 3 digits after the 299 sub-code.
        /// </summary>
        public static string RejectPercentage(AlraTorConfiguration stc)
        {
            string stc_cmd = "";
            string[] array;

            array = stc.RejectPercentage.Split(',');
            foreach (string weight in array)
            {
                stc_cmd += weight.ToString().PadLeft(3, '0');
            }

            stc_cmd = "T:M:]:299" + stc_cmd + ":";

            return stc_cmd;
        }

        /// <summary>
        /// Till number zero-padded to 6 (7 becomes "000007") and name right-padded with spaces to
        /// 20.
        /// </summary>
        public static string TillNameNumber(AlraTorConfiguration stc)
        {
            string stc_cmd;
     
            stc_cmd = "T:M:>:2" + stc.Till.ToString().PadLeft(6, '0') + stc.Name.ToString().PadRight(20, ' ') + ":";

            return stc_cmd;
        }

        /// <summary>
        /// Takes item denomIdx from each comma-separated currency list. IsCoin "-1" becomes "1" and
        /// "0" becomes "2". The pence value is padded to 5 digits ("50" becomes "00050") and the
        /// bag quantity to 4.
        /// </summary>
        public static string DenominationConfig(AlraTorConfiguration stc, int denomIdx)
        {
            string stc_cmd;

            stc_cmd = "T:M:i:2:" + denomIdx.ToString().PadLeft(2, '0') + ":" 
                                + stc.Currency_LongName.Split(',')[denomIdx].ToString()  + ":"                    
                                + stc.Currency_ShortName.Split(',')[denomIdx]+ ":"                      
                                + stc.Currency_PenceValue.Split(',')[denomIdx].ToString().PadLeft(5, '0')  + ":" 
                                + stc.Currency_IsCoin.Split(',')[denomIdx].Replace("-1", "1").Replace("0", "2")  + ":"
                                + stc.Currency_BagQty.Split(',')[denomIdx].ToString().PadLeft(4, '0') + ":";

            return stc_cmd;
        }



        /// <summary>
        /// Pairs the text posted to the device with the substring expected in its confirming
        /// message.
        /// </summary>
        private class STCcommand
        {
            public string Request { get; set; }
            public string Reply { get; set; }
        }

    }
}

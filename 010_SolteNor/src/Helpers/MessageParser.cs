/*
 * Parses framed messages from the device, routes them to other consumers, and copies their fields
 * into the static DeviceStatus, NoteDepositorStatus and DeviceConfiguration holders.
 * ParseDeviceMessage accepts only text containing both AFMSMTILL and AFMEND. It first hands the
 * message to the QuadaNor, Dataminer, server and POS routes and to STCdownloader, then runs every
 * Process method whose tag appears in the text, so one message can update several holders. The
 * Process methods split on ':' and read fields at fixed indexes, so they depend on the device's
 * field layout. The POS and server routes strip the markers before queueing and raise DataReady
 * with the same stripped text.
 */
using System.Globalization;
using SolteNor.Controllers;
using SolteNor.Objects;

namespace SolteNor.Helpers
{
    internal static class MessageParser
    {
        /// <summary>
        /// Raised with the stripped text each time SendToPos or SendToServer queues it, so in
        /// server mode one message can raise it twice.
        /// </summary>
        public static EventHandler<string> DataReady;
        internal static void ParseDeviceMessage(string device_message)
        {
            try
            {
                // Routing runs before any field parsing, so a message is forwarded even if parsing
                // it later throws.
                if (IsAlratorMessage(device_message))
                {
                    SendToQuadanor(device_message);
                    SendToDataminer(device_message);
                    SendToServer(device_message);
                    SendToPos(device_message);
                    STCdownloader.DeviceMessage(device_message);

                    // These are independent ifs on substrings, not a switch. ProcessDIS,
                    // ProcessTIL, ProcessSTA and ProcessTAi have no catch of their own, so a short
                    // or malformed message throws out to the catch below and skips every later
                    // step, including the Device repost; the other Process methods catch and log
                    // their own errors.
                    if (device_message.Contains(":DIS:") || device_message.Contains(":MVT:"))
                    {
                        ProcessDIS(device_message);
                    }

                    if (device_message.Contains(":TIL:"))
                    {
                        ProcessTIL(device_message);
                    }

                    if (device_message.Contains(":STA:"))
                    {
                        ProcessSTA(device_message);
                    }

                    if (device_message.Contains(":INF:"))
                    {
                        ProcessINF(device_message);
                    }

                    if (device_message.Contains(":FWT:"))
                    {
                        ProcessFWT(device_message);
                    }

                    if (device_message.Contains(":CUP:"))
                    {
                        ProcessCUP(device_message);
                    }

                    // These tags are matched without a leading colon, so they hit wherever the
                    // characters occur in the text.
                    if (device_message.Contains("T:A:H"))
                    {
                        ProcessTAH(device_message);
                    }

                    if (device_message.Contains("T:M:g"))
                    {
                        ProcessTMg(device_message);
                    }

                    if (device_message.Contains("T:A:0"))
                    {
                        ProcessTM0(device_message);
                    }

                    if (device_message.Contains("T:A:i"))
                    {
                        ProcessTAi(device_message);
                    }

                    // Any message containing T:M:6:Q marks the device as connected.
                    if (device_message.Contains("T:M:6:Q"))
                    {
                        DeviceStatus.IsConnected = 1;
                    }

                    // These replies are put back, markers included, on the Device queue, which
                    // Dataminer's reader also feeds.
                    if (device_message.Contains("T:M:6:Q:") ||
                        device_message.Contains("T:M:h:AFMEND") ||
                        device_message.Contains(":T:M:U:") ||
                        device_message.Contains(":T:M:>:") ||
                        device_message.Contains(":T:M:P:RCT:") ||
                        device_message.Contains(":T:M:P:GIN:"))
                    {
                        MessageQueues.PostQueueMessage(MessageQueues.Device, device_message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        static void SendToPos(string device_message)
        {
            // Posts a stripped copy when any listed tag appears; RemoveHeadAndTail runs twice,
            // once for the queue and once for DataReady, giving equal text.
            if (device_message.Contains(":DIS:") ||
                device_message.Contains(":TCH:") ||
                device_message.Contains(":TCL:") ||
                device_message.Contains(":TIL:") ||
                device_message.Contains(":MVT:") ||
                device_message.Contains(":PRM") ||
                device_message.Contains(":T:A:;:") ||
                device_message.Contains("T:A:5:5") ||
                device_message.Contains(":SRZ:") ||
                device_message.Contains("T:A:;:"))
            {
                MessageQueues.PostQueueMessage(MessageQueues.Pos, RemoveHeadAndTail(device_message));
                Logging.Write("SendToPos() " + device_message);
                DataReady?.Invoke(null, RemoveHeadAndTail(device_message));
            }
        }

        /// <summary>
        /// Sent only when dataminer_enabled is set. Covers SendToQuadanor's patterns plus T:M:6:
        /// and T:M:h:00.
        /// </summary>
        static void SendToDataminer(string device_message)
        {
            if (AppConfig.dataminer_enabled)
            {
                if (device_message.Contains("T:M:@") ||
                    device_message.Contains("T:M:CUP") ||
                    device_message.Contains("T:M:FWT") ||
                    device_message.Contains("T:M:GWT") ||
                    device_message.Contains("T:M:6:") ||
                    device_message.Contains("T:M:h:00"))
                {
                    Logging.Write("SendToDataminer() " + device_message);
                    // Dataminer's writer loop takes these from the queue and sends them whole,
                    // markers included.
                    MessageQueues.PostQueueMessage(MessageQueues.Dataminer, device_message);
                }
            }
        }

        static void SendToQuadanor(string device_message)
        {
            // Unlike the queue routes, the message goes, markers and all, straight to
            // QuadaNor.PostTransaction.
            if (AppConfig.quadanor_enabled)
            {
                if (device_message.Contains("T:M:@") ||
                    device_message.Contains("T:M:CUP") ||
                    device_message.Contains("T:M:FWT") ||
                    device_message.Contains("T:M:GWT"))
                {
                    Logging.Write("SendToQuadanor() " + device_message);
                    QuadaNor.PostTransaction(device_message);
                }
            }
        }

        /// <summary>
        /// Only in server mode. This also posts to the Pos queue, so in server mode a frame that
        /// matches here and in SendToPos, e.g. :TIL:, is posted twice.
        /// </summary>
        static void SendToServer(string device_message)
        {
            // ServerMode is tested first, so outside server mode no tag test runs.
            if (SmartCashDrawer.ServerMode && (device_message.Contains(":CUP:") ||
                device_message.Contains(":TIL:") ||
                device_message.Contains(":FWT:") ||
                device_message.Contains(":STA:") ||
                device_message.Contains(":INF:") ||
                device_message.Contains(":CUP:") ||
                device_message.Contains(":T:A:H:") ||
                device_message.Contains("T:A:;:")))
            {
                MessageQueues.PostQueueMessage(MessageQueues.Pos, RemoveHeadAndTail(device_message));
                Logging.Write("SendToServer() " + device_message);
                DataReady?.Invoke(null, RemoveHeadAndTail(device_message));
            }
        }

        static void ProcessDIS(string sDIS)
        {
            Logging.Write("ProcessDIS() " + sDIS);
            // Shared by :DIS: and :MVT:. Field 14 is the discrepancy, 15 the till value in pence,
            // 16–30 the fifteen till counts, 31 the note depositor value and 32–38 its seven
            // counts; with fewer than 39 fields an IndexOutOfRangeException is thrown.
            string[] one = sDIS.Split(':');
            DeviceStatus.DiscrepancyValueInPence = int.Parse(one[14]);
            DeviceStatus.TillValueInPence = int.Parse(one[15]);
            DeviceStatus.TillCounts[0] = int.Parse(one[16]);
            DeviceStatus.TillCounts[1] = int.Parse(one[17]);
            DeviceStatus.TillCounts[2] = int.Parse(one[18]);
            DeviceStatus.TillCounts[3] = int.Parse(one[19]);
            DeviceStatus.TillCounts[4] = int.Parse(one[20]);
            DeviceStatus.TillCounts[5] = int.Parse(one[21]);
            DeviceStatus.TillCounts[6] = int.Parse(one[22]);
            DeviceStatus.TillCounts[7] = int.Parse(one[23]);
            DeviceStatus.TillCounts[8] = int.Parse(one[24]);
            DeviceStatus.TillCounts[9] = int.Parse(one[25]);
            DeviceStatus.TillCounts[10] = int.Parse(one[26]);
            DeviceStatus.TillCounts[11] = int.Parse(one[27]);
            DeviceStatus.TillCounts[12] = int.Parse(one[28]);
            DeviceStatus.TillCounts[13] = int.Parse(one[29]);
            DeviceStatus.TillCounts[14] = int.Parse(one[30]);
            NoteDepositorStatus.CurrentValue = int.Parse(one[31]);
            NoteDepositorStatus.CurrentCount[0] = int.Parse(one[32]);
            NoteDepositorStatus.CurrentCount[1] = int.Parse(one[33]);
            NoteDepositorStatus.CurrentCount[2] = int.Parse(one[34]);
            NoteDepositorStatus.CurrentCount[3] = int.Parse(one[35]);
            NoteDepositorStatus.CurrentCount[4] = int.Parse(one[36]);
            NoteDepositorStatus.CurrentCount[5] = int.Parse(one[37]);
            NoteDepositorStatus.CurrentCount[6] = int.Parse(one[38]);
            // A parsed DIS or MVT sets weighing to 0; ProcessSTA sets it to -1 or 1.
            DeviceStatus.IsWeighing = 0;
        }

        static void ProcessTIL(string sTIL)
        {
            Logging.Write("ProcessTIL() " + sTIL);
            // The same till block as ProcessDIS, one field earlier: 13 is the value and 14–28 the
            // counts, with no discrepancy field and no length check.
            string[] one = sTIL.Split(':');
            DeviceStatus.TillValueInPence = int.Parse(one[13]);
            DeviceStatus.TillCounts[0] = int.Parse(one[14]);
            DeviceStatus.TillCounts[1] = int.Parse(one[15]);
            DeviceStatus.TillCounts[2] = int.Parse(one[16]);
            DeviceStatus.TillCounts[3] = int.Parse(one[17]);
            DeviceStatus.TillCounts[4] = int.Parse(one[18]);
            DeviceStatus.TillCounts[5] = int.Parse(one[19]);
            DeviceStatus.TillCounts[6] = int.Parse(one[20]);
            DeviceStatus.TillCounts[7] = int.Parse(one[21]);
            DeviceStatus.TillCounts[8] = int.Parse(one[22]);
            DeviceStatus.TillCounts[9] = int.Parse(one[23]);
            DeviceStatus.TillCounts[10] = int.Parse(one[24]);
            DeviceStatus.TillCounts[11] = int.Parse(one[25]);
            DeviceStatus.TillCounts[12] = int.Parse(one[26]);
            DeviceStatus.TillCounts[13] = int.Parse(one[27]);
            DeviceStatus.TillCounts[14] = int.Parse(one[28]);
        }

        static void ProcessTAi(string data)
        {
            Logging.Write("ProcessTAi() " + data);
            // Fifteen entries, each four fields wide: the name at 10 + 4n and its pence value at
            // 12 + 4n, so n = 0 reads fields 10 and 12 and n = 14 reads fields 66 and 68.
            string[] one = data.Split(':');
            int namepos = 10;
            int valpos = 12;
            for (int n = 0; n <= 14; n++)
            {
                string ssc = one[namepos];
                // A œ in the name is replaced by the symbol for DeviceConfiguration.Currency; for
                // any other or null currency the name is stored unchanged.
                if (ssc.Contains("œ"))
                {
                    Logging.Error("Invalid currency symbol");
                    switch (DeviceConfiguration.Currency)
                    {
                        case "GBP":
                            Logging.Error("Replace british pound");
                            ssc = ssc.Replace("œ", "£");
                            break;
                        case "EUR":
                            Logging.Error("Replace Euro");
                            ssc = ssc.Replace("œ", "€");
                            break;
                        case "USD":
                            Logging.Error("Replace USD Dollar");
                            ssc = ssc.Replace("œ", "$");
                            break;
                    }
                    Console.WriteLine(DeviceConfiguration.Currency);
                }

                DeviceConfiguration.Denom_Shortnames[n] = ssc;
                namepos = namepos + 4;
                // A non-numeric value throws here, and nothing in this method catches it.
                DeviceConfiguration.Denom_PenceValues[n] = Convert.ToInt32(one[valpos]);
                valpos = valpos + 4;
            }

        }

        static void ProcessTMh(string data)
        {
            Logging.Write("ProcessTMh() " + data);
        }

        public static void ProcessSTA(string sta)
        {
            Logging.Write("ProcessSTA() " + sta);
            // Reset to -1 first, so a message with fewer than 9 fields leaves weighing at -1 and
            // the other status fields unchanged.
            DeviceStatus.IsWeighing = -1;
            string[] one = sta.Split(':'); if (one.Length >= 9)
            {
                DeviceStatus.IsOpen = int.Parse(one[5]);
                DeviceStatus.SecondsOpen = int.Parse(one[7]);
                DeviceStatus.CurrentState = one[8];

                // A field 6 equal to 0 means weighing (1); any other number leaves -1.
                if (int.Parse(one[6]) == 0)
                {
                    DeviceStatus.IsWeighing = 1;
                }
            }
        }

        /// <summary>
        /// Single-letter specifiers accept one or two digits, so both unpadded and zero-padded
        /// drawer fields parse.
        /// </summary>
        const string DrawerDate = "d/M/yyyy H:m:s";

        static void ProcessINF(string inf)
        {
            try
            {
                Logging.Write("Procesinf() " + inf);
                string[] one = inf.Split(':');
                if (one.Length >= 30)
                {
                    // Fields 5–7 are the drawer's day, month and year, whatever the current culture.
                    DeviceConfiguration.SystemDatetime = DateTime.ParseExact(one[5] + "/" + one[6] + "/" + one[7] + " " + one[8] + ":" + one[9] + ":" + one[10], DrawerDate, CultureInfo.InvariantCulture);
                    DeviceConfiguration.TillNumber = int.Parse(one[11]);
                    DeviceConfiguration.TillName = one[12];
                    DeviceConfiguration.MACaddress = one[13];
                    DeviceConfiguration.IPaddress = one[14];
                    DeviceConfiguration.SubnetMask = one[15];
                    DeviceConfiguration.NetworkAdapterEnabled = int.Parse(one[16]);
                    DeviceConfiguration.FirmwareVersion = one[17];
                    DeviceConfiguration.DISEnabled = int.Parse(one[18]);
                    DeviceConfiguration.DrawerOpenings = int.Parse(one[19]);
                    // Field 20 is an enum index; Enum.GetName returns null when no member has that
                    // value, leaving Currency null.
                    DeviceConfiguration.Currency = Enum.GetName(typeof(DeviceConfiguration.Currencies), int.Parse(one[20]));
                    DeviceConfiguration.LastSystemUpdate = DateTime.ParseExact(one[21] + "/" + one[22] + "/" + one[23] + " " + one[24] + ":" + one[25] + ":" + one[26], DrawerDate, CultureInfo.InvariantCulture);
                    // Field 27 is skipped.
                    DeviceConfiguration.PhysicalCompartments = int.Parse(one[28]);
                    DeviceConfiguration.ActiveCompartments = int.Parse(one[29]);
                    DeviceConfiguration.ActiveCoinCompartments = int.Parse(one[30]);
                }
                else
                {
                    Logging.Write("INF is less than 30 elements, total elements " + one.Count().ToString());
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        static void ProcessCUP(string cup)
        {
            try
            {
                Logging.Write("ProcessCUP() " + cup);
                string[] one = cup.Split(':');
                // Needs more than 20 fields; fields 5–19 are read as fifteen integer cup weights.
                if (one.Length > 20)
                {
                    // 0 = AFMSMTILL
                    // 1 = T
                    // 2 = S
                    // 3 = CUP
                    // 4 = 00
                    DeviceStatus.CupWeights[0] = int.Parse(one[5]);
                    DeviceStatus.CupWeights[1] = int.Parse(one[6]);
                    DeviceStatus.CupWeights[2] = int.Parse(one[7]);
                    DeviceStatus.CupWeights[3] = int.Parse(one[8]);
                    DeviceStatus.CupWeights[4] = int.Parse(one[9]);
                    DeviceStatus.CupWeights[5] = int.Parse(one[10]);
                    DeviceStatus.CupWeights[6] = int.Parse(one[11]);
                    DeviceStatus.CupWeights[7] = int.Parse(one[12]);
                    DeviceStatus.CupWeights[8] = int.Parse(one[13]);
                    DeviceStatus.CupWeights[9] = int.Parse(one[14]);
                    DeviceStatus.CupWeights[10] = int.Parse(one[15]);
                    DeviceStatus.CupWeights[11] = int.Parse(one[16]);
                    DeviceStatus.CupWeights[12] = int.Parse(one[17]);
                    DeviceStatus.CupWeights[13] = int.Parse(one[18]);
                    DeviceStatus.CupWeights[14] = int.Parse(one[19]);
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        static void ProcessFWT(string fwt)
        {
            try
            {
                Logging.Write("ProcessFWT() " + fwt);
                string[] one = fwt.Split(':');
                if (one.Length > 20)
                {
                    // 0 = AFMSMTILL
                    // 1 = T
                    // 2 = S
                    // 3 = FWT
                    // 4 = 00
                    DeviceStatus.FactoredWeights[0] = Convert.ToDouble(one[5]);
                    DeviceStatus.FactoredWeights[1] = Convert.ToDouble(one[6]);
                    DeviceStatus.FactoredWeights[2] = Convert.ToDouble(one[7]);
                    DeviceStatus.FactoredWeights[3] = Convert.ToDouble(one[8]);
                    DeviceStatus.FactoredWeights[4] = Convert.ToDouble(one[9]);
                    DeviceStatus.FactoredWeights[5] = Convert.ToDouble(one[10]);
                    DeviceStatus.FactoredWeights[6] = Convert.ToDouble(one[11]);
                    DeviceStatus.FactoredWeights[7] = Convert.ToDouble(one[12]);
                    DeviceStatus.FactoredWeights[8] = Convert.ToDouble(one[13]);
                    DeviceStatus.FactoredWeights[9] = Convert.ToDouble(one[14]);
                    DeviceStatus.FactoredWeights[10] = Convert.ToDouble(one[15]);
                    DeviceStatus.FactoredWeights[11] = Convert.ToDouble(one[16]);
                    DeviceStatus.FactoredWeights[12] = Convert.ToDouble(one[17]);
                    DeviceStatus.FactoredWeights[13] = Convert.ToDouble(one[18]);
                    DeviceStatus.FactoredWeights[14] = Convert.ToDouble(one[19]);
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        static void ProcessTAH(string tAH)
        {
            try
            {
                Logging.Write("ProcessTAH() " + tAH);
                if (tAH.Length > 90)
                {
                    // Indexes count from the raw text, start marker included; the 20 characters
                    // from index 78 become the STC file name.
                    DeviceConfiguration.STCfile = tAH.Substring(78, 20);
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        static void ProcessTMg(string tmg)
        {
            try
            {
                Logging.Write("ProcessTMg() " + tmg);
                string[] one = tmg.Split(':');
                if (one.Length >= 6)
                {
                    // Field 5 maps to a currency name and field 6 to a language name; an unknown
                    // index gives null.
                    DeviceConfiguration.Currency = Enum.GetName(typeof(DeviceConfiguration.Currencies), int.Parse(one[5]));
                    DeviceConfiguration.Language = Enum.GetName(typeof(DeviceConfiguration.Languages), int.Parse(one[6]));
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        static void ProcessTM0(string tm0)
        {
            try
            {
                Logging.Write("ProcessTM0 " + tm0);
                string[] one = tm0.Split(':');
                if (one.Length >= 6)
                {
                    // Fields 4, 5 and 6 are the IP address, subnet mask and gateway.
                    DeviceConfiguration.IPaddress = one[4];
                    DeviceConfiguration.SubnetMask = one[5];
                    DeviceConfiguration.Gateway = one[6];
                }
            }
            catch (Exception e)
            {
                Logging.Error(e.Message);
            }
        }

        internal static bool IsAlratorMessage(string received_message)
        {
            // Null and empty give false; otherwise both markers must appear anywhere, in any
            // order, so "AFMENDxAFMSMTILL" also returns true.
            if (received_message != null)
            {
                if (received_message.Length > 0)
                {
                    if (received_message.Contains("AFMSMTILL"))
                    {
                        if (received_message.Contains("AFMEND"))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        internal static string RemoveHeadAndTail(string device_message)
        {
            string returnable = device_message;
            try
            {
                // Example: "AFMSMTILL:T:M:P:RCT:AFMEND" becomes ":T:M:P:RCT:AFMEND", then
                // ":T:M:P:RCT:", then "RCT:".
                returnable = returnable.Replace("AFMSMTILL", "");

                returnable = returnable.Replace("AFMEND", "");

                returnable = returnable.Replace(":T:M:P:", "");

                // Tildes become colons only after the :T:M:P: removal, so a ~T~M~P~ sequence is
                // not removed.
                returnable = returnable.Replace('~', ':');
            }
            catch (Exception ex)
            {
                // On failure, whatever was converted so far is returned.
                Logging.Error(ex.Message);
            }

            return returnable;
        }

    }
}

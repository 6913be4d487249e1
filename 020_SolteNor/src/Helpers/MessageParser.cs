/*
 * Decodes colon-separated text messages from a cash device and copies their fields into the static
 * DeviceStatus and DeviceConfiguration state. ParseDeviceMessage is the entry point. It drops
 * anything that lacks both framing markers and hands every framed message to STCdownloader. It
 * then runs each handler whose tag occurs in the text, so one message can trigger several
 * handlers. Each handler splits on ':' and reads values from fixed field positions, overwriting
 * the shared fields in place, and some message types are also queued on MessageQueues.Dataminer.
 */
using SolteNor.Objects;
using static SolteNor.DeviceConfiguration;
using static SolteNor.DeviceStatus;


namespace SolteNor.Helpers
{
    internal static class MessageParser
    {
        public static EventHandler<string>? NewPosMessageAvailable;

        /// <summary>
        /// Tags are tested with Contains rather than by position, so the checks are independent and
        /// handlers run in the order written below. The DIS/MVT, TIL, T:A:i and STA handlers have
        /// no catch of their own. A parse failure in one of them jumps to the outer catch, which
        /// skips every later handler and the Dataminer post, while fields it already wrote stay
        /// changed.
        /// </summary>
        internal static void ParseDeviceMessage(string device_message)
        {
            try
            {
                if (IsAlratorMessage(device_message))
                {
                    // Every framed message reaches STCdownloader before any tag is examined,
                    // including messages that no handler below recognises.
                    STCdownloader.DeviceMessage(device_message);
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
                    if (device_message.Contains("T:A:H"))
                    {
                        ProcessTAH(device_message);
                    }
                    if (device_message.Contains("T:M:g"))
                    {
                        ProcessTMg(device_message);
                    }
                    if(device_message.Contains("T:A:0"))
                    {
                        ProcessTM0(device_message);
                    }
                    if (device_message.Contains("T:A:i"))
                    {
                        ProcessTAi(device_message);
                    }
                    // Forwarding comes last, so by the time a matching message is queued, any
                    // handler it also matched has already updated the shared state.
                    if (device_message.Contains("T:M:@") ||
                        device_message.Contains("T:M:CUP") ||
                        device_message.Contains("T:M:FWT") ||
                        device_message.Contains("T:M:GWT") ||
                        device_message.Contains("T:M:6:") ||
                        device_message.Contains("T:M:h"))
                    {
                        MessageQueues.PostQueueMessage(MessageQueues.Dataminer, device_message);
                    }

                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// DIS and MVT share one layout: field 14 is the discrepancy and field 15 the till value,
        /// both in pence. Fifteen till counts follow in fields 16 to 30, then the note depositor
        /// value in 31 and its seven counts in 32 to 38. Indices count from the start of the whole
        /// framed string, since nothing is stripped before splitting.
        /// </summary>
        private static void ProcessDIS(string sDIS)
        {
            Logging.Write("ProcessDIS()");

            string[] DIS_Message = sDIS.Split(':');
            DeviceStatus.DiscrepancyValueInPence = Int32.Parse(DIS_Message[14]);
            DeviceStatus.TillValueInPence = Int32.Parse(DIS_Message[15]);
            DeviceStatus.TillCounts[0]    = Int32.Parse(DIS_Message[16]);
            DeviceStatus.TillCounts[1]    = Int32.Parse(DIS_Message[17]);
            DeviceStatus.TillCounts[2]    = Int32.Parse(DIS_Message[18]);
            DeviceStatus.TillCounts[3]    = Int32.Parse(DIS_Message[19]);
            DeviceStatus.TillCounts[4]    = Int32.Parse(DIS_Message[20]);
            DeviceStatus.TillCounts[5]    = Int32.Parse(DIS_Message[21]);
            DeviceStatus.TillCounts[6]    = Int32.Parse(DIS_Message[22]);
            DeviceStatus.TillCounts[7]    = Int32.Parse(DIS_Message[23]);
            DeviceStatus.TillCounts[8]    = Int32.Parse(DIS_Message[24]);
            DeviceStatus.TillCounts[9]    = Int32.Parse(DIS_Message[25]);
            DeviceStatus.TillCounts[10]   = Int32.Parse(DIS_Message[26]);
            DeviceStatus.TillCounts[11]   = Int32.Parse(DIS_Message[27]);
            DeviceStatus.TillCounts[12]   = Int32.Parse(DIS_Message[28]);
            DeviceStatus.TillCounts[13]   = Int32.Parse(DIS_Message[29]);
            DeviceStatus.TillCounts[14]   = Int32.Parse(DIS_Message[30]);

            NoteDepositorStatus.CurrentValue = Int32.Parse(DIS_Message[31]);
            NoteDepositorStatus.CurrentCount[0] = Int32.Parse(DIS_Message[32]);
            NoteDepositorStatus.CurrentCount[1] = Int32.Parse(DIS_Message[33]);
            NoteDepositorStatus.CurrentCount[2] = Int32.Parse(DIS_Message[34]);
            NoteDepositorStatus.CurrentCount[3] = Int32.Parse(DIS_Message[35]);
            NoteDepositorStatus.CurrentCount[4] = Int32.Parse(DIS_Message[36]);
            NoteDepositorStatus.CurrentCount[5] = Int32.Parse(DIS_Message[37]);
            NoteDepositorStatus.CurrentCount[6] = Int32.Parse(DIS_Message[38]);

            // ProcessSTA is the only other writer of IsWeighing in this class and sets it to -1 or
            // 1, so 0 means the latest of the two to run was a DIS/MVT.
            DeviceStatus.IsWeighing = 0;
        }

        /// <summary>
        /// TIL carries the till value at field 13 and the same fifteen counts at 14 to 28, one
        /// position earlier than in a DIS message, so the two index sets must not be merged. Unlike
        /// DIS, it leaves the discrepancy, the note depositor and IsWeighing untouched.
        /// </summary>
        private static void ProcessTIL(string sTIL)
        {
            Logging.Write("ProcessTIL()");

            string[] TIL_Message = sTIL.Split(':');
            DeviceStatus.TillValueInPence   = Int32.Parse(TIL_Message[13]);
            DeviceStatus.TillCounts[0]      = Int32.Parse(TIL_Message[14]);
            DeviceStatus.TillCounts[1]      = Int32.Parse(TIL_Message[15]);
            DeviceStatus.TillCounts[2]      = Int32.Parse(TIL_Message[16]);
            DeviceStatus.TillCounts[3]      = Int32.Parse(TIL_Message[17]);
            DeviceStatus.TillCounts[4]      = Int32.Parse(TIL_Message[18]);
            DeviceStatus.TillCounts[5]      = Int32.Parse(TIL_Message[19]);
            DeviceStatus.TillCounts[6]      = Int32.Parse(TIL_Message[20]);
            DeviceStatus.TillCounts[7]      = Int32.Parse(TIL_Message[21]);
            DeviceStatus.TillCounts[8]      = Int32.Parse(TIL_Message[22]);
            DeviceStatus.TillCounts[9]      = Int32.Parse(TIL_Message[23]);
            DeviceStatus.TillCounts[10]     = Int32.Parse(TIL_Message[24]);
            DeviceStatus.TillCounts[11]     = Int32.Parse(TIL_Message[25]);
            DeviceStatus.TillCounts[12]     = Int32.Parse(TIL_Message[26]);
            DeviceStatus.TillCounts[13]     = Int32.Parse(TIL_Message[27]);
            DeviceStatus.TillCounts[14]     = Int32.Parse(TIL_Message[28]);
        }

        /// <summary>
        /// Fields repeat in groups of four per denomination, with the short name first and the
        /// pence value two fields later. For denomination x the name is at 10 + 4x and the value at
        /// 12 + 4x, so x = 0 reads fields 10 and 12 and x = 14 reads fields 66 and 68. All fifteen
        /// slots are rewritten.
        /// </summary>
        private static void ProcessTAi(string data)
        {
            string[] M = data.Split(':');
            int DenomationIndex = 10;
            int DenomationValue = 12;

            for (int x = 0; x <= 14; x++)
            {
                DeviceConfiguration.Denom_Shortnames[x] = M[DenomationIndex];
                DenomationIndex += 4;
                DeviceConfiguration.Denom_PenceValues[x] = Convert.ToInt32(M[DenomationValue]);
                DenomationValue += 4;
            }
        }
        private static void ProcessTMh(string data)
        {
        }
        /// <summary>
        /// IsWeighing is set to -1 before the length check, so even a short STA clears the earlier
        /// value. Field 5 holds the open flag, field 7 the seconds open and field 8 the state text.
        /// IsWeighing becomes 1 only when field 6 parses to 0.
        /// </summary>
        private static void ProcessSTA(string sta)
        {

            Logging.Write("ProcessSTA()");

            DeviceStatus.IsWeighing = -1;

            string[] STA_Message = sta.Split(':');

            if (STA_Message.Length >= 8)
            {
                DeviceStatus.IsOpen = Int32.Parse(STA_Message[5]);
                DeviceStatus.SecondsOpen = Int32.Parse(STA_Message[7]);
                DeviceStatus.CurrentState = STA_Message[8];
                if (Int32.Parse(STA_Message[6]) == 0)
                { 
                    DeviceStatus.IsWeighing = 1;
                }
            }
        }

        /// <summary>
        /// The body has its own catch, so a malformed INF never stops the later handlers in
        /// ParseDeviceMessage.
        /// </summary>
        private static void ProcessINF(string inf)
        {
            try
            {
                Logging.Write("Procesinf() " + inf);
                string[] INF_Message = inf.Split(':');
                if (INF_Message.Length >= 30)
                {
                    // Six fields are joined as "a/b/c d:e:f" and passed to DateTime.Parse, so the
                    // current culture decides which of the first three is read as day, month or
                    // year.
                    DeviceConfiguration.SystemDatetime = DateTime.Parse(INF_Message[5] + "/" + INF_Message[6] + "/" + INF_Message[7] + " " + INF_Message[8] + ":" + INF_Message[9] + ":" + INF_Message[10]);
                    DeviceConfiguration.TillNumber = Int32.Parse(INF_Message[11]);
                    DeviceConfiguration.TillName = INF_Message[12];
                    DeviceConfiguration.MACaddress = INF_Message[13];
                    DeviceConfiguration.IPaddress = INF_Message[14];
                    DeviceConfiguration.SubnetMask = INF_Message[15];
                    DeviceConfiguration.NetworkAdapterEnabled = Int32.Parse(INF_Message[16]);
                    DeviceConfiguration.FirmwareVersion = INF_Message[17];
                    DeviceConfiguration.DISEnabled = Int32.Parse(INF_Message[18]);
                    DeviceConfiguration.DrawerOpenings = Int32.Parse(INF_Message[19]);

                    // The numeric code in field 20 is mapped to a Currencies member name.
                    // Enum.GetName returns null for a number with no member, and that null is
                    // stored as is.
                    DeviceConfiguration.Currency = Enum.GetName(typeof(Currencies), Int32.Parse(INF_Message[20]));
                    DeviceConfiguration.LastSystemUpdate = DateTime.Parse(INF_Message[21] + "/" + INF_Message[22] + "/" + INF_Message[23] + " " + INF_Message[24] + ":" + INF_Message[25] + ":" + INF_Message[26]);
                    // Field 27 is not read; the compartment counts start at field 28.
                    DeviceConfiguration.PhysicalCompartments = Int32.Parse(INF_Message[28]);
                    DeviceConfiguration.ActiveCompartments = Int32.Parse(INF_Message[29]);
                    DeviceConfiguration.ActiveCoinCompartments = Int32.Parse(INF_Message[30]);
                }
                else
                {
                    Logging.Write("INF is less than 30 elements, total elements " + INF_Message.Count().ToString());
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// Fields 5 to 19 fill the fifteen cup weight slots in order, so slot i comes from field i
        /// + 5. An unparsable field aborts the rest, and the slots before it stay written.
        /// </summary>
        private static void ProcessCUP(string cup)
        {
            try
            {
                Logging.Write("ProcessCUP() " + cup);
                string[] CUP_Message = cup.Split(':');
                if (CUP_Message.Length > 20)
                {
                    DeviceStatus.CupWeights[0] = Int32.Parse(CUP_Message[5]);
                    DeviceStatus.CupWeights[1] = Int32.Parse(CUP_Message[6]);
                    DeviceStatus.CupWeights[2] = Int32.Parse(CUP_Message[7]);
                    DeviceStatus.CupWeights[3] = Int32.Parse(CUP_Message[8]);
                    DeviceStatus.CupWeights[4] = Int32.Parse(CUP_Message[9]);
                    DeviceStatus.CupWeights[5] = Int32.Parse(CUP_Message[10]);
                    DeviceStatus.CupWeights[6] = Int32.Parse(CUP_Message[11]);
                    DeviceStatus.CupWeights[7] = Int32.Parse(CUP_Message[12]);
                    DeviceStatus.CupWeights[8] = Int32.Parse(CUP_Message[13]);
                    DeviceStatus.CupWeights[9] = Int32.Parse(CUP_Message[14]);
                    DeviceStatus.CupWeights[10] = Int32.Parse(CUP_Message[15]);
                    DeviceStatus.CupWeights[11] = Int32.Parse(CUP_Message[16]);
                    DeviceStatus.CupWeights[12] = Int32.Parse(CUP_Message[17]);
                    DeviceStatus.CupWeights[13] = Int32.Parse(CUP_Message[18]);
                    DeviceStatus.CupWeights[14] = Int32.Parse(CUP_Message[19]);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        private static void ProcessFWT(string fwt)
        {
            try
            {
                Logging.Write("ProcessFWT() " + fwt);
                string[] FLT_Message = fwt.Split(':');
                if (FLT_Message.Length > 20)
                {
                    DeviceStatus.FactoredWeights[0] = Convert.ToDouble(FLT_Message[5]);
                    DeviceStatus.FactoredWeights[1] = Convert.ToDouble(FLT_Message[6]);
                    DeviceStatus.FactoredWeights[2] = Convert.ToDouble(FLT_Message[7]);
                    DeviceStatus.FactoredWeights[3] = Convert.ToDouble(FLT_Message[8]);
                    DeviceStatus.FactoredWeights[4] = Convert.ToDouble(FLT_Message[9]);
                    DeviceStatus.FactoredWeights[5] = Convert.ToDouble(FLT_Message[10]);
                    DeviceStatus.FactoredWeights[6] = Convert.ToDouble(FLT_Message[11]);
                    DeviceStatus.FactoredWeights[7] = Convert.ToDouble(FLT_Message[12]);
                    DeviceStatus.FactoredWeights[8] = Convert.ToDouble(FLT_Message[13]);
                    DeviceStatus.FactoredWeights[9] = Convert.ToDouble(FLT_Message[14]);
                    DeviceStatus.FactoredWeights[10] = Convert.ToDouble(FLT_Message[15]);
                    DeviceStatus.FactoredWeights[11] = Convert.ToDouble(FLT_Message[16]);
                    DeviceStatus.FactoredWeights[12] = Convert.ToDouble(FLT_Message[17]);
                    DeviceStatus.FactoredWeights[13] = Convert.ToDouble(FLT_Message[18]);
                    DeviceStatus.FactoredWeights[14] = Convert.ToDouble(FLT_Message[19]);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other handlers this one does not split. It copies a fixed 20-character slice
        /// starting at character 78 of the raw framed message, so it depends on exact character
        /// offsets.
        /// </summary>
        private static void ProcessTAH(string tAH)
        {
            try
            {
                if (tAH.Length > 90)
                {
                    DeviceConfiguration.STCfile = tAH.Substring(78, 20);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// Field 5 is a Currencies number and field 6 a Languages number, each stored as its member
        /// name. This overwrites any Currency set by ProcessINF, so whichever message arrives last
        /// wins.
        /// </summary>
        private static void ProcessTMg(string tmg)
        {
            try
            {
                string[] T_MG = tmg.Split(':');
                if (T_MG.Length >= 6)
                {
                    DeviceConfiguration.Currency = Enum.GetName(typeof(Currencies), Int32.Parse(T_MG[5]));
                    DeviceConfiguration.Language = Enum.GetName(typeof(Languages), Int32.Parse(T_MG[6]));
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }
        /// <summary>
        /// Reached through the "T:A:0" tag. Fields 4, 5 and 6 are stored as text with no address
        /// validation.
        /// </summary>
        private static void ProcessTM0(string tm0)
        {
            try
            {
                string[] TM0 = tm0.Split(':');
                if (TM0.Length >= 6)
                {
                    DeviceConfiguration.IPaddress = TM0[4];
                    DeviceConfiguration.SubnetMask = TM0[5];
                    DeviceConfiguration.Gateway = TM0[6];
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }


        /// <summary>
        /// Both markers must appear somewhere in the text, in any order or position. Null or empty
        /// input returns false rather than throwing.
        /// </summary>
        internal static bool IsAlratorMessage(string received_message)
        {
            if ((received_message != null
                && received_message.Length > 0
                && received_message.Contains("AFMSMTILL")
                && received_message.Contains("AFMEND")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every occurrence of each marker is removed, then '~' becomes ':'. For example,
        /// "AFMSMTILL:T:M:P:a~bAFMEND" becomes ":T:M:P:a~bAFMEND", then ":T:M:P:a~b", then "a~b",
        /// then "a:b". For null input the first Replace throws, the error is logged and null is
        /// returned.
        /// </summary>
        internal static string RemoveHeadAndTail(string device_message)
        {
            string message_body = device_message;
            try
            {
                Logging.Write("RemoveHeadAndTail()");
                //get rid of head and tail
                Logging.Write("sMessage before " + message_body);
                message_body = message_body.Replace("AFMSMTILL", "");
                message_body = message_body.Replace("AFMEND", "");//6 chars
                message_body = message_body.Replace(":T:M:P:", "");
                message_body = message_body.Replace('~', ':');//need to change the separator to the known fault one
                Logging.Write("sMessage after " + message_body);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

            return message_body;
        }
    }
}

/*
 * Loads a till configuration file, turns it into a fixed list of device commands and tracks the
 * device's replies until each command is confirmed. Download converts a non-XML file with an
 * external converter, deserializes the XML into AlraTorConfiguration, builds request/reply pairs
 * with the formatting methods in the Downloads region, stores them in stc_pending and posts every
 * framed request to the device queue at once. Each device message must then go to DeviceMessage;
 * ConfirmUpdate removes the first pending entry whose Reply appears in it and raises
 * STCDownload_Progress, and STCDownload_Completed is raised once none remain. A second Download
 * replaces stc_pending, so one download is tracked at a time.
 */
namespace SolteNor.Helpers
{
	public static class STCdownloader
	{
		/// <summary>
		/// Pairs a request body with a substring expected in the device's reply that confirms it.
		/// </summary>
		private class STCcommand
		{
			public string? Request { get; set; }
			public string? Reply { get; set; }
		}

		private const string STC2XML_APP = "STC2XML.exe";
		private const string STC_FILE_EXT = ".stc";
		private const string STC_XML_FILE_EXT = ".xml";

		public static event EventHandler STCDownload_Started;					// download begun
		public static event EventHandler STCDownload_Progress;					// update done, calling code can increment progress bar
		public static event EventHandler<int> STCDownload_Completed;			// download finished

		// The commands of the download under way, ticked off by ConfirmUpdate as the device replies.
		private static List<STCcommand>? stc_pending;

		public static void Download(string fname)
		{
			// stc_pending is assigned before any command is posted, so replies can be matched as
			// soon as they arrive.
			SendSTCcommands(stc_pending = PrepSTCcommands(SerialiseSTCfile(fname)));
		}

		// Each device message goes to ConfirmUpdate while a download is under way; the download
		// ends with its last confirmed command.
		internal static void DeviceMessage(string device_message)
		{
			// ConfirmUpdate runs only while a list is held, and the list is dropped only when this
			// message confirmed something and left it empty.
			if (stc_pending != null && ConfirmUpdate(stc_pending, device_message) > 0 && stc_pending.Count == 0)
				stc_pending = null;
		}

		private static SolteNor.Objects.AlraTorConfiguration SerialiseSTCfile(string fname)
		{
			// Returned unchanged if reading fails, so a bad file yields a default configuration
			// rather than null.
			SolteNor.Objects.AlraTorConfiguration? stc = new SolteNor.Objects.AlraTorConfiguration();

			// The check is case-sensitive; e.g. 'till.stc' has the converter run and then
			// 'till.stc.xml' read, and a name such as 'till.cfg' skips the converter yet still has
			// '.xml' appended.
			if (!fname.Contains(STC_XML_FILE_EXT))
			{
				try
				{
					RunSTC2XMLConverter(fname);
					// RunSTC2XMLConverter catches its own exceptions, so this line always runs.
					fname += STC_XML_FILE_EXT;
				}
				catch (Exception) { }
			}

			try
			{
				// A missing file or XML that does not match the type falls to the catch below.
				StreamReader fs = new StreamReader(fname);
				Type t = typeof(SolteNor.Objects.AlraTorConfiguration);
				System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(t);
				stc = (SolteNor.Objects.AlraTorConfiguration)x.Deserialize(fs);
				return stc;
			}
			catch (Exception) { return stc; }
		}

		// build downloads list, ready to add to worker
		private static List<STCcommand> PrepSTCcommands(SolteNor.Objects.AlraTorConfiguration xml_stc)
		{
			List<STCcommand> stc_commands = new List<STCcommand>();

			// With a null configuration the list stays empty.
			if (xml_stc != null)
			{
				// Sixteen fixed commands and 15 denomination commands make 31 entries; this order
				// is the order they are posted and the order ConfirmUpdate searches them.
				stc_commands.Add(new STCcommand { Request = StoreDetails(xml_stc), Reply = "T:A:H:2" });
				stc_commands.Add(new STCcommand { Request = TillNameNumber(xml_stc), Reply = "T:A:>:2" });
				stc_commands.Add(new STCcommand { Request = CurrencyLanguage(xml_stc), Reply = "T:M:g:" });
				stc_commands.Add(new STCcommand { Request = CurrencyChar(xml_stc), Reply = "T:A:j:2" });
				stc_commands.Add(new STCcommand { Request = WeighingConfig(xml_stc), Reply = "T:A:4:2" });
				stc_commands.Add(new STCcommand { Request = CalibrationWeights(xml_stc), Reply = "T:A:U:2995" });
				stc_commands.Add(new STCcommand { Request = GramWeights(xml_stc), Reply = "T:A:U:2993" });
				stc_commands.Add(new STCcommand { Request = CupWeights(xml_stc), Reply = "T:A:U:2991" });
				stc_commands.Add(new STCcommand { Request = ConfidenceThresholds(xml_stc), Reply = "T:A:T:2991" });
				stc_commands.Add(new STCcommand { Request = EDDConfig(xml_stc), Reply = "T:A:9:" });
				stc_commands.Add(new STCcommand { Request = HandshakeDestination(xml_stc), Reply = "T:M:G:" });
				// An empty Reply is contained in every string, so any message matching none of the
				// pending entries before this one confirms it.
				stc_commands.Add(new STCcommand { Request = IPAddress(xml_stc), Reply = "" });
				stc_commands.Add(new STCcommand { Request = MaxAllowed(xml_stc), Reply = "T:A:W:" });
				stc_commands.Add(new STCcommand { Request = NetworkAdapter(xml_stc), Reply = "T:M:P:INF:" });
				stc_commands.Add(new STCcommand { Request = OptimumConfig(xml_stc), Reply = "T:A:I" });
				stc_commands.Add(new STCcommand { Request = RejectPercentage(xml_stc), Reply = "T:A:]:" });

				// Denominations 0 to 14 are read from the comma lists, so each Currency_ list
				// needs at least 15 entries or DenominationConfig throws.
				for (int i = 0; i < 15; i++)							// all denominations
				{
					var denom_request = DenominationConfig(xml_stc, i);
					// The reply key carries the two-digit index, e.g. i = 7 gives 'T:A:i:2:07:'.
					stc_commands.Add(new STCcommand { Request = denom_request, Reply = "T:A:i:2:" + i.ToString().PadLeft(2, '0') + ":" });
				}
			}
			return stc_commands;
		}

		// use tx queue to send all the commands
		private static void SendSTCcommands(List<STCcommand> stc_commands)
		{
			// Raised before anything is posted, with null sender and arguments.
			STCDownload_Started?.Invoke(null, null);

			// All requests are posted without waiting; confirmation comes later through
			// DeviceMessage. NetworkAdapter's request, for example, goes out as
			// 'AFMSMTILL:T:M:f:1:AFMEND'.
			foreach (var cmd in stc_commands)
			{
				// send the command(s) and await replies
				MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:" + cmd.Request.ToString() + "AFMEND");
			}
		}

		// run downloaded stc to xml application if required
		private static void RunSTC2XMLConverter(string fname)
		{
			// Runs only for a non-empty name containing .stc in any letter case.
			if (fname.Length > 0 && fname.ToLower().Contains(SolteNor.Helpers.STCdownloader.STC_FILE_EXT))
			{
				try
				{
					System.Diagnostics.Process p = new System.Diagnostics.Process();
					p.StartInfo.FileName = STC2XML_APP;
					p.StartInfo.ArgumentList.Add(fname);
					// The second argument is the name joined to the current directory with a
					// backslash.
					p.StartInfo.ArgumentList.Add(Environment.CurrentDirectory + "\\" + fname);
					p.StartInfo.ErrorDialog = true;
					p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;

					p.Start();
					// Waits at most 300000 ms (five minutes); the caller then reads the XML
					// whether or not the converter has finished.
					p.WaitForExit(300000);
				}
				catch (Exception) { }
			}
		}

		// remove from the update list (match request and response)
		private static int ConfirmUpdate(List<STCcommand> stc_commands, string device_message)
		{
			int updated_count = 0;

			if (stc_commands != null && stc_commands.Count() > 0)
			{
				Logging.Write("+++ received " + device_message);

				// Only the first entry whose Reply appears in the message is removed, so a message
				// confirms at most one command.
				foreach (var cmd in stc_commands)
				{
					if (device_message.Contains(cmd.Reply))
					{
						Logging.Write("+++ match found, removed " + cmd.Reply);
						// Removing during the foreach is allowed only because of the break below;
						// continuing the loop would throw InvalidOperationException.
						stc_commands.Remove(cmd);

						updated_count++;

						EventHandler? handler = STCDownload_Progress;
						if (handler != null)
						{
							handler(null, null);
						}
						break;
					}
				}
			}

			var remaining = UpdatesRemaining(stc_commands);
			if (remaining == 0)
			{
				// Raised with 0 every time the list is empty after matching; DeviceMessage then
				// drops the list, so a download completes once.
				STCDownload_Completed?.Invoke(null, remaining);
			}

			return updated_count;
		}

		/// <summary>
		/// Logs the count and the Reply of each command still outstanding.
		/// </summary>
		private static int UpdatesRemaining(List<STCcommand> stc_commands)
		{
			int remaining_count = 0;

			if (stc_commands != null)
			{
				remaining_count = stc_commands.Count();
				Logging.Write("Count " + remaining_count.ToString());
				foreach (var cmd in stc_commands)
				{
					Logging.Write("+++ Remaining " + cmd.Reply);
				}
			}
			return remaining_count;
		}

		#region Downloads

		/// <summary>
		/// Fixed-width record: name space-padded to 15, branch zero-padded to 6 (42 becomes
		/// 000042), three address lines space-padded to 20 each, 81 characters in all; padding
		/// never truncates, so a longer value shifts every later field.
		/// </summary>
		public static string StoreDetails(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string X = "T:M:H:2";
			X += stc.StoreName.ToString().PadRight(15, ' ');
			X += stc.StoreBranch.ToString().PadLeft(6, '0');
			X += stc.StoreAddress1.ToString().PadRight(20, ' ');
			X += stc.StoreAddress2.ToString().PadRight(20, ' ');
			X += stc.StoreAddress3.ToString().PadRight(20, ' ');
			X += ":";
			return X;
		}

		/// <summary>
		/// Colon-separated rather than fixed-width, so each value is sent as it stands.
		/// </summary>
		public static string CurrencyLanguage(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string X = "T:M:g:";
			X += "2" + ":";
			X += stc.TillCurrency.ToString() + ":";
			X += stc.DisplaySize.ToString() + ":";
			X += stc.Language.ToString() + ":";
			X += stc.TillType.ToString() + ":";
			return X;
		}

		public static string CurrencyChar(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string X = "T:M:j:";
			X += "2" + ":";
			X += stc.PoundCharDisplay + ":";
			X += stc.PoundCharPrinted + ":";
			return X;
		}

		/// <summary>
		/// Packs the weighing settings into one unseparated string, so each field's position
		/// depends on the widths before it; only some fields are padded, and the rest are appended
		/// at whatever length they have.
		/// </summary>
		public static string WeighingConfig(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string X = "T:M:4:";
			X += "2";
			X += stc.Channel.Replace(",", string.Empty);
			X += stc.Cup.Replace(",", string.Empty);
			// Each comma-separated gain is zero-padded to three digits, e.g. '5,12' becomes
			// '005012'.
			foreach (string s in stc.Gain.Split(','))
			{
				X += s.PadLeft(3, '0');
			}
			X += stc.ControlReads.ToString();
			X += stc.CalibrationReads.ToString();
			X += stc.CoinReads.ToString();
			X += stc.NoteReads.ToString();
			X += stc.LiftReads.ToString();

			foreach (string s in stc.RejectThreshold.Split(','))
			{
				X += s.ToString().PadLeft(2, '0');
			}
			X += stc.TillDenominations.ToString();

			foreach (string s in stc.TrimmingThreshold.Split(','))
			{
				X += s.ToString().PadLeft(2, '0');
			}
			X += stc.CheckAndTrimThreshold.ToString();
			X += stc.TrimAndTrimThreshold.ToString();
			X += stc.TrimmingDelay.ToString().PadLeft(3, '0');
			// Each flag becomes one digit, 1 for true and 0 for false.
			X += Convert.ToInt32(Convert.ToBoolean(stc.LiftCoin)).ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.TillBackDoor)).ToString();
			X += "0";                                                             // spare
			X += stc.DiscrepancyRetries.ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.EnterAtEndShift));
			X += Convert.ToInt32(Convert.ToBoolean(stc.AutoEndDayFromEPOS));
			X += Convert.ToInt32(Convert.ToBoolean(stc.AutoEndShiftFromEPOS));
			X += Convert.ToInt32(Convert.ToBoolean(stc.AutoStartShiftAfterEndShift));
			X += stc.TimeOutSeconds.ToString().PadLeft(3, '0');
			X += stc.AllowedKeyPadFunctions.ToString().PadLeft(8, '0');
			X += Convert.ToInt32(Convert.ToBoolean(stc.AutoCreditFromEPOS));
			X += Convert.ToInt32(Convert.ToBoolean(stc.AutoDebitFromEPOS));
			return X + ":";
		}

		public static string CalibrationWeights(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.CalibrationWeight.Split(','))
			{
				// Each weight is zero-padded to 12 characters, e.g. '500' becomes '000000000500'.
				s += (element.ToString().PadLeft(12, '0'));
			}
			return "T:M:U:2995" + s + ":";
		}

		public static string GramWeights(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.GramWeight.Split(','))
			{
				Logging.Write(float.Parse(element, System.Globalization.CultureInfo.InvariantCulture).ToString("0000000.0000", System.Globalization.CultureInfo.InvariantCulture));
				// Formatted with 7 integer and 4 decimal digits, e.g. 2.5 becomes "0000002.5000";
				// the decimal separator is always a full stop.
				s += (float.Parse(element, System.Globalization.CultureInfo.InvariantCulture).ToString("0000000.0000", System.Globalization.CultureInfo.InvariantCulture));
			}
			return "T:M:U:2993" + s + ":";
		}

		public static string CupWeights(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.CupWeight.Split(','))
			{
				s += (element.ToString().PadLeft(12, '0'));
			}
			return "T:M:U:2991" + s + ":";
		}

		public static string ConfidenceThresholds(SolteNor.Objects.AlraTorConfiguration stc)
		{
			/* LEN:3 */
			string maxconf = "";
			string minconf = "";
			string maxmove = "";
			string notfact = "";
			string liftwei = "";

			foreach (string element in stc.MaxConfidence.Split(','))
			{
				maxconf += (element.ToString().PadLeft(3, '0'));
			}
			foreach (string element in stc.MinConfidence.Split(','))
			{
				minconf += (element.ToString().PadLeft(3, '0'));
			}
			foreach (string element in stc.MaxMovement.Split(','))
			{
				maxmove += (element.ToString().PadLeft(3, '0'));
			}
			// E.g. '0' is sent as '0000.0' and '1.25' as '001.25'.
			foreach (string element in stc.NoteFactor.Split(','))
			{
				var f = element == "0" ? "0.0" : element;   // bug in converter - don't allow zero
				notfact += (f.ToString().PadLeft(6, '0'));  // pad to 6 chars
			}
			foreach (string element in stc.LiftWeight.Split(','))
			{
				// Lift weights are joined with no padding or separator.
				liftwei += (element.ToString());
			}
			// Groups go out in fixed order: maximum confidence, minimum confidence, maximum
			// movement, note factors, lift weights.
			return "T:M:T:299" + maxconf + minconf + maxmove + notfact + liftwei + ":";
		}

		public static string EDDConfig(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string X = "T:M:9:" + "2";
			X += stc.AlertTrigger.ToString().PadLeft(4, '0');
			X += stc.AlertPrint.ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.LocalPrinter)).ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.LocalKeypad)).ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.LocalLCD)).ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.PrintSuspect)).ToString();
			X += Convert.ToInt32(Convert.ToBoolean(stc.DoEndDay)).ToString();
			// Hour and minute are not padded, so an hour of 9 and a minute of 5 are sent as '95'.
			X += stc.EndDayHour.ToString();
			X += stc.EndDayMinute.ToString();
			return X += ":";
		}

		public static string HandshakeDestination(SolteNor.Objects.AlraTorConfiguration stc)
		{
			return "T:M:G:2" + stc.HandShakeDestination.ToString() + stc.EPOSDataSource.ToString() + ":";
		}

		public static string IPAddress(SolteNor.Objects.AlraTorConfiguration stc)
		{
			var ipaddress = stc.IP_Address.Contains("255.255.") ?
					"192.168.0.83" :
					stc.IP_Address;

			// Colon-separated; its entry in PrepSTCcommands has an empty Reply.
			return "T:M:0:" + "2" + ":" + ipaddress + ":" + stc.IP_Subnet + ":" + stc.IP_Gateway + ":";
		}

		public static string MaxAllowed(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.MaxAllowed.Split(','))
			{
				s += (element.ToString().PadLeft(3, '0'));
			}
			return "T:M:W:299" + s + ":";
		}

		public static string NetworkAdapter(SolteNor.Objects.AlraTorConfiguration stc)
		{
			// Matching is exact and case-sensitive: 'true' or '1' sends 1, while 'True' sends 0.
			string en = (stc.NetworkEnabled == "true" || stc.NetworkEnabled == "1") ? "1" : "0";
			return "T:M:f:" + en + ":";
		}

		public static string OptimumConfig(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.OptimumNumber.Split(','))
			{
				s += (element.ToString().PadLeft(2, '0'));
			}
			// E.g. optimum numbers '3,10' and a maximum note value of 5000 give
			// 'T:M:I:20310005000:'.
			return "T:M:I:2" + s + stc.MaximumNoteValue.ToString().PadLeft(6, '0') + ":";
		}

		public static string RejectPercentage(SolteNor.Objects.AlraTorConfiguration stc)
		{
			string s = "";
			foreach (string element in stc.RejectPercentage.Split(','))
			{
				s += (element.ToString().PadLeft(3, '0'));
			}
			return "T:M:]:299" + s + ":";
		}

		public static string TillNameNumber(SolteNor.Objects.AlraTorConfiguration stc)
		{
			// Till number zero-padded to 6 and name space-padded to 20; e.g. till 7 gives
			// '000007'.
			return "T:M:>:" + "2" + stc.Till.ToString().PadLeft(6, '0') + stc.Name.ToString().PadRight(20, ' ') + ":";
		}

		public static string DenominationConfig(SolteNor.Objects.AlraTorConfiguration stc, int denomIdx)
		{
			// Zero-padded to two digits to match the reply key built in PrepSTCcommands.
			string denomN = denomIdx.ToString().PadLeft(2, '0') + ":";
			string X = "T:M:i:2:";

			X += denomN;

			// Each field is the denomIdx-th entry of its comma list; an index past the list's end
			// throws IndexOutOfRangeException.
			X += stc.Currency_LongName.Split(',')[denomIdx].ToString() + ":";
			X += stc.Currency_ShortName.Split(',')[denomIdx] + ":";
			X += stc.Currency_PenceValue.Split(',')[denomIdx].ToString().PadLeft(5, '0') + ":";
			// '-1' becomes '1' and '0' becomes '2'; the second Replace acts on every '0' character
			// left.
			X += stc.Currency_IsCoin.Split(',')[denomIdx].Replace("-1", "1").Replace("0", "2") + ":";
			X += stc.Currency_BagQty.Split(',')[denomIdx].ToString().PadLeft(4, '0') + ":";
			return X;
		}

		#endregion
	}
}

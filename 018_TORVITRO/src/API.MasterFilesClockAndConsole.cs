/*
 * Drives a controller over a hex-text request/reply protocol for file transfer, file create and
 * delete, clock setting, console commands, device registration, and decoding of packed status
 * records. Each exchange first checks LockStatus and MID. It then advances the shared FCS counter
 * into an AID, assembles a frame into the data field together with key, and calls SendData. The
 * reply, MID, AID and expected code (the request code plus 0x80) then go to CheckMID. File writes
 * cut the local file into MaxPackageLength chunks sent with their byte offsets, while reads and
 * verifies request chunk after chunk until a short reply arrives. The Tcl-prefixed methods repeat
 * their counterparts but store results in fields instead of out parameters.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Data.Odbc;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace TORVITRO
{
	public partial class API : iAPI
	{
		/// <param name="Sfile">计算机文件全名称</param>
		/// <param name="Dfile">控制器文件全名称</param>
		public Int32 MSTFileWrite(String Sfile, String Dfile)
		{
			// The operation proceeds only when LockStatus renders as "0"; any other value returns
			// LockSign before InitData runs or anything is sent.
			if(LockStatus.ToString()=="0")
            {
                // A zero MID returns NoMasterID at once, because every frame and every reply check
                // is built around the master ID.
                if(this.MID == 0)  return NoMasterID;
				// InitData and GlobalVarible(true) run before each file transfer; any exception
				// from GlobalVarible is swallowed and reported as XmlConfigSign, so nothing is
				// sent when that setup fails.
				InitData();
                isOperateFile = true;
				try
				{
					GlobalVarible(true);
				}
				catch
				{
					return XmlConfigSign;
				}
				// The whole local file is loaded and turned into a hex string, two characters per
				// byte; no catch surrounds this, so a missing or unreadable Sfile throws out of
				// this method before the controller file is activated.
				Byte[] sbyArray = System.IO.File.ReadAllBytes(Sfile);
				String strArray = ByteArrayToHexString(sbyArray);
				Int32 activeFile = 0;
				// The master ID is rendered in upper-case hex padded to eight characters and used
				// both to build each frame and to match replies in CheckMID, e.g. MID 26 gives
				// "0000001A".
				String strMID = FillZero(NumberToHex(MID).ToUpper(),8);
				
                String AID = "";
				String strData = "";
				String Position = "00000000";
				String LPDU2 = "0000";
				// The controller-side file must be made active before any data packet goes out; a
				// non-zero result aborts with AccessFileSign.
				activeFile = SetActiveFile(Dfile);
				if(activeFile != 0) return AccessFileSign;
				// MaxPackageNum is a ceiling division of the byte count by MaxPackageLength: with
				// a 1000-byte file and MaxPackageLength 256, 1000 % 256 is 232, so the count is
				// 1000 / 256 + 1 = 4. An empty file gives 0.
				if(strArray.Length/2%MaxPackageLength==0)
					MaxPackageNum = Convert.ToInt32(strArray.Length / 2 / MaxPackageLength);
				else
					MaxPackageNum = Convert.ToInt32(strArray.Length / 2 / MaxPackageLength) + 1;
				// The loop has no condition of its own; it ends only when strArray has been fully
				// consumed or by an early return. An empty file therefore sends no packet and
				// falls through to SuccessSign.
				for(int count = 0;true;)//下载数据包序列	
				{
                    if (strArray.Length <= 0) break;
                    // FCS is a shared frame counter advanced before every request and wrapped from
                    // 255 to 0, so it stays within one byte; its hex form becomes the AID that
                    // CheckMID compares against the reply.
                    FCS++;
                    if (FCS > 255) FCS = 0;
                    AID = NumberToHex(FCS).ToUpper();
                    // Each pass slices off at most MaxPackageLength bytes, twice as many hex
                    // characters. A 300-byte file with MaxPackageLength 256 sends 256 bytes at
                    // position 0, then the remaining 44 bytes at position 256 with a length field
                    // of 0x2C.
                    if (strArray.Length > MaxPackageLength * 2)
                    {
                        strData = strArray.Substring(0, MaxPackageLength * 2);
                        LPDU2 = FillZero(NumberToHex(MaxPackageLength), 4);
                        strArray = strArray.Substring(MaxPackageLength * 2);
                    }
                    else
                    {
                        strData = strArray;
						LPDU2 = FillZero(NumberToHex(strArray.Length/2), 4);
						strArray="";
					}
                    // Position is the byte offset of this chunk in the file, computed from the
                    // chunk index before count is incremented, so the first chunk always goes to
                    // offset 0.
                    Position = FillZero(NumberToHex(count * MaxPackageLength), 8);
                    count++;
				    
				    // CurrentPackageNum holds the 1-based number of the packet now being sent and
				    // keeps the last value when the loop ends.
				    CurrentPackageNum = count;

                    // Both multi-byte fields are reordered by LeftToRight before they enter the
                    // frame, and the same function is applied when the length and position are
                    // read back from replies.
                    LPDU2 = LeftToRight(LPDU2);
                    Position = LeftToRight(Position);
				    // The frame is MID, AID, command 64, length field, position field and chunk.
				    // SendData takes no arguments, so data and key must be set before calling it;
				    // key joins MID and FCS, e.g. "26_7".
				    data = strMID+AID+"64"+LPDU2+Position+strData;
				    key=MID.ToString()+"_"+FCS.ToString();
                    // Cancellation is checked both before and after the exchange, so a cancel
                    // raised while SendData is waiting still returns CancelSign instead of the
                    // reply being processed.
                    if (isCancelVoid) return CancelSign;
                    string sendBackData = SendData();
                    if (isCancelVoid) return CancelSign;
                    // An empty reply maps to MasterLinkSign and ends the transfer at the current
                    // packet, leaving earlier packets already sent.
                    if (sendBackData.Length > 0)
                    {
                        // A reply that fails CheckMID against code E4, or that acknowledges zero
                        // bytes, is handed to ErrorPackage, whose result is returned and stops the
                        // loop.
                        if (CheckMID(strMID, AID, "E4", sendBackData))
                        {
                            Int32 ActiveStartAddress = 0;
                            // Characters 12 to 15 of the reply hold the acknowledged byte count
                            // and characters 16 to 23 the position, each reordered by LeftToRight
                            // before HexToNum.
                            int num = HexToNum(LeftToRight(sendBackData.Substring(12, 4)));
                            if (num > 0)
                            {
                                String position = LeftToRight(sendBackData.Substring(16, 8));
                                ActiveStartAddress = HexToNum(position);
                            }
                            else
                                return ErrorPackage(sendBackData);
                        }
                        else
                            return ErrorPackage(sendBackData);
				    }
				    else
				    	return MasterLinkSign; 
                }             
			}
			else
				return LockSign;
			return SuccessSign;
		}
		/// <param name="Sfile">计算机文件全名称</param>
		/// <param name="Dfile">控制器文件全名称</param>
		public Int32 MSTFileRead(String Sfile, String Dfile)
        {
			// hexArray accumulates the payload of every reply in order; it is written to Sfile
			// only if at least one chunk arrived.
			String hexArray= "";
            if (LockStatus.ToString() == "0")
            {
				if(MID == 0)  return NoMasterID;
                InitData();
                // isOperateFile is set true before each file operation and is not reset by these
                // methods.
                isOperateFile = true;
                try
                {
                    GlobalVarible(true);
                }
                catch
                {
                  return  XmlConfigSign;
                }
                Int32 activeFile = 0;
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String AID = "";
                String Position = "00000000";
                String LPDU2 = "0000";
                activeFile = SetActiveFile(Dfile);
                if (activeFile != 0) return AccessFileSign;
                // The size of the controller file is not known before reading, so MaxPackageNum is
                // set to UnknownPackageNum instead of a computed count.
                MaxPackageNum = UnknownPackageNum;
                string strStatus = " ";
                int count = 0;
                // LPDU2num starts at MaxPackageLength so the first request is always sent. The
                // loop continues only while replies report full packets; a smaller count,
                // including zero, ends it. For a 600-byte file and MaxPackageLength 256, replies
                // of 256, 256 and 88 bytes stop it after the third request.
                int LPDU2num = MaxPackageLength;
                 while (LPDU2num >= MaxPackageLength)
                 {
                     if (strStatus == null) break; 
                        //下载数据包序列	
                        FCS++;
                        if (FCS > 255) FCS = 0;
                        AID = NumberToHex(FCS).ToUpper();
                        // Every read request asks for a full MaxPackageLength bytes at the next
                        // offset; the length in the reply decides whether another request follows.
                        LPDU2 = FillZero(NumberToHex(MaxPackageLength),4);
                        Position = FillZero(NumberToHex(count * MaxPackageLength),8);
                        count++;

                         CurrentPackageNum = count;

                        LPDU2 = LeftToRight(LPDU2);
                        Position = LeftToRight(Position);
                        // Command 63 carries only the length and position fields, with no payload;
                        // its reply is checked against code E3.
                        data = strMID + AID + "63" + LPDU2 +Position;
                        key=MID.ToString()+"_"+FCS.ToString();
                        Int32 ActiveStartAddress = 0;
                        if (isCancelVoid) return CancelSign;
                        string sendBackData = SendData();
                        if (isCancelVoid) return CancelSign;
                        if (sendBackData.Length > 0)
                        {
                            if (CheckMID(strMID, AID, "E3", sendBackData))
                            {
                                //读取数据个数
                                LPDU2num = HexToNum(LeftToRight(sendBackData.Substring(12, 4)));
                                // A matching reply with zero length appends nothing but still ends
                                // the loop, since 0 is below MaxPackageLength.
                                if (LPDU2num > 0)
                                {
                                    //读取开始位置
                                    ActiveStartAddress = HexToNum(LeftToRight(sendBackData.Substring(16, 8)));
                                    // Everything from character 24 to the end of the reply is
                                    // taken as file data, without being cut to LPDU2num bytes.
                                    strStatus = sendBackData.Substring(24);
                                     hexArray += strStatus;
                                }
                            }
                            else
                                return ErrorPackage(sendBackData);
                        }
                        else
                            return MasterLinkSign; 
                    } 
                
                // An empty hexArray means no chunk was received and returns FailedSign; Sfile is
                // then neither created nor changed.
                if (hexArray.Length > 0)
                {
                    if (File.Exists(Sfile) == false)
                    {
                        FileStream fif = File.Create(Sfile);
                        fif.Close();
                    }

                    // File.WriteAllBytes replaces any existing content of Sfile with the bytes
                    // converted from the accumulated hex string.
                    File.WriteAllBytes(Sfile, HexStringToByteArray(hexArray));
                    return SuccessSign;
                }
                else
                    return FailedSign;
            }
			else
				return LockSign;
        }
		
		/// <param name="Sfile">计算机文件全名称</param>
		/// <param name="Dfile">控制器文件全名称</param>
		public Int32 MSTFileVerify(String Sfile, String Dfile)
        {
            // Verification downloads the controller file with the same 63/E3 exchange as
            // MSTFileRead and compares the collected hex with the hex of the local file.
            String hexArray = "";
            if (LockStatus.ToString() == "0")
            {
				if(MID == 0)  return NoMasterID;
                InitData();
                isOperateFile = true;
                try
                {
                    GlobalVarible(true);
                }
                catch
                {
                   return XmlConfigSign;
                }
                // The local file is read before the controller file is activated, so a missing
                // Sfile throws before any frame is sent.
                Byte[] sbyArray = System.IO.File.ReadAllBytes(Sfile);
                String strArray = ByteArrayToHexString(sbyArray);
                Int32 activeFile = 0;
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String AID = "";
                String Position = "00000000";
                String LPDU2 = "0000";
                activeFile = SetActiveFile(Dfile);
                if (activeFile != 0) return AccessFileSign;
                // MaxPackageNum comes from the local file's size here, by the same ceiling
                // division as in MSTFileWrite.
                if (strArray.Length / 2 % MaxPackageLength == 0)
                    MaxPackageNum = Convert.ToInt32(strArray.Length / 2 / MaxPackageLength);
                else
                    MaxPackageNum = Convert.ToInt32(strArray.Length / 2 / MaxPackageLength) + 1;
                string strStatus = " ";
                int count = 0;
                int LPDU2num = MaxPackageLength;
                while (LPDU2num >= MaxPackageLength)
                {
                    if (strStatus == null) break;
                    // Besides the short-packet rule, reading stops once the collected hex is at
                    // least as long as the local file's hex, so a longer controller file is read
                    // only to the end of the chunk that reaches that length. An empty local file
                    // stops before any request.
                    if (hexArray.Length >= strArray.Length) break;
                   
                         //下载数据包序列	
                    FCS++;
                    if (FCS > 255) FCS = 0;
                    AID = NumberToHex(FCS).ToUpper();
                    LPDU2 = FillZero(NumberToHex(MaxPackageLength), 4);
                    Position = FillZero(NumberToHex(count * MaxPackageLength), 8);
                    count++;

                    CurrentPackageNum = count;

                    LPDU2 = LeftToRight(LPDU2);
                    Position = LeftToRight(Position);
                    data = strMID + AID + "63" + LPDU2 + Position;
                    key = MID.ToString() + "_" + FCS.ToString();
                    Int32 ActiveStartAddress = 0;
                    if (isCancelVoid) return CancelSign;
                    string sendBackData = SendData();
                    if (isCancelVoid) return CancelSign;
                    if (sendBackData.Length > 0)
                    {
                        if (CheckMID(strMID, AID, "E3", sendBackData))
                        {
                            //读取数据个数
                            LPDU2num = HexToNum(LeftToRight(sendBackData.Substring(12, 4)));
                            if (LPDU2num > 0)
                            {
                                //读取开始位置
                                ActiveStartAddress = HexToNum(LeftToRight(sendBackData.Substring(16, 8)));
                                strStatus = sendBackData.Substring(24);
                                hexArray += strStatus;
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    else
                        return MasterLinkSign; 
                }
                // Both strings are upper-cased before comparing, so letter case in the hex from
                // either side does not matter; any difference in length or content yields
                // VerifySign.
                if (strArray.ToUpper() == hexArray.ToUpper())
                    return SuccessSign;
                else
                    return VerifySign;
            }
			else
				return LockSign;
        }
		/// <param name="Dfile">控制器文件全名称</param>
		public Int32 MSTFileCreate(String Dfile)
		{
			if (LockStatus.ToString()=="0") 
            {
				if(MID == 0)  return NoMasterID;
                InitData();
				// Single-request commands advance FCS exactly as the transfer loops do, so each
				// frame from this class carries the next counter value.
				FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String strFilePath = "";
                String LPDU2 = "0000";
                // An empty Dfile sends length 0000 and no path bytes. Otherwise the path is
                // converted with StringToByte and hex-encoded, while the length field takes the
                // string's character count, e.g. "a.bin" gives 5.
                if (Dfile.Length > 0)
                {
                    strFilePath = ByteArrayToHexString(StringToByte(Dfile));
                    LPDU2 = FillZero(NumberToHex(Dfile.Length).ToUpper(), 4);
                }
                LPDU2 = LeftToRight(LPDU2);				
                this.data = strMID + AID + "65" + LPDU2 + strFilePath;
                key=MID.ToString()+"_"+FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                // SuccessSign needs a reply that passes CheckMID with code E5 and carries a
                // non-zero length field; anything else goes through ErrorPackage.
                if (sendBackData.Length > 0)
                {
                    // Any exception while parsing, such as a reply too short for Substring(12, 4),
                    // is caught and turned into ErrorPackage of the raw reply.
                    try
                    {
                        if (CheckMID(strMID, AID, "E5", sendBackData))
                        {
                            String FileName = "";
                            String sMID = LeftToRight(sendBackData.Substring(12, 4));
                            int num = HexToNum(sMID);
                            if (num > 0)
                            {
                                FileName = ByteToString(HexStringToByteArray(sendBackData.Substring(16)));
                            }
                            else
                                return ErrorPackage(sendBackData);
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;
		}
		/// <param name="Dfile">控制器文件全名称</param>
		public Int32 MSTFileDelete(String Dfile)
		{
			if (LockStatus.ToString()=="0") 
            {
				if(MID == 0)  return NoMasterID;
                InitData();
				// Deletion builds the same frame as MSTFileCreate but with command 66, and accepts
				// only a reply with code E6 and a non-zero length.
				FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String strFilePath = "";
                String LPDU2 = "0000";
                if (Dfile.Length > 0)
                {
                    strFilePath = ByteArrayToHexString(StringToByte(Dfile));
                    LPDU2 = FillZero(NumberToHex(Dfile.Length).ToUpper(), 4);
                }
                LPDU2 = LeftToRight(LPDU2);		
                this.data = strMID + AID + "66" + LPDU2 + strFilePath;
                key=MID.ToString()+"_"+FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "E6", sendBackData))
                        {
                            String FileName = "";
                            String sMID = LeftToRight(sendBackData.Substring(12, 4));
                            int num = HexToNum(sMID);
                            if (num > 0)
                            {
                                FileName = ByteToString(HexStringToByteArray(sendBackData.Substring(16)));
                            }
                            else
                                return ErrorPackage(sendBackData);
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;
		}
		
        /// <summary>
        /// Sends command 70 with an optional date-time and returns, through date, the value the
        /// controller reports in its F0 reply.
        /// </summary>
        public Int32 MSTSetTime(string dateTime, out string date)
        {
            date = "";
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
				FCS++;
			    if(FCS>255) FCS=0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String strState = "";
                String LPDU2 = "0000";
                // If dateTime is empty or Convert.ToDateTime cannot parse it under the current
                // culture, the exception is swallowed and strState and LPDU2 stay empty and 0000,
                // so the frame goes out with no time payload instead of failing.
                try
                {
                    if (dateTime.Length > 0)
                    {
                        strState = FormatDateTime(Convert.ToDateTime(dateTime), 0);
                        // The length field is fixed at 6 whatever FormatDateTime returned, and it
                        // is set only after the conversion succeeded.
                        LPDU2 = FillZero(NumberToHex(6).ToUpper(), 4);
                    }
                }
                catch
                {
                }
                LPDU2 = LeftToRight(LPDU2);
                this.data = strMID + AID + "70" + LPDU2 + strState;
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "F0", sendBackData))
                        {
                            String sMID = LeftToRight(sendBackData.Substring(12, 4));
                            int num = HexToNum(sMID);
                            // A zero length in the F0 reply still returns SuccessSign, leaving
                            // date as the empty string set at entry.
                            if (num > 0)
                            {
                                // The string overload of FormatDateTime turns the hex from
                                // character 16 onward back into the text handed out through date.
                                date = FormatDateTime(sendBackData.Substring(16), 0);
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;
		}
		/// <summary>
		/// Same exchange as MSTSetTime, but the reported value is stored in MasterDateTime; that
		/// field keeps its previous value on a zero-length reply or an error.
		/// </summary>
		public Int32 TclMSTSetTime(string dateTime)
		{
			if(LockStatus.ToString()=="0") 
			{
				if(MID == 0)  return NoMasterID;
				InitData();
				FCS++;
				if(FCS>255) FCS=0;
				String AID = NumberToHex(FCS).ToUpper();
				String strMID = FillZero(NumberToHex(MID).ToUpper(),8);
				String strState = "";
				String LPDU2 = "0000";
				try
				{
					if(dateTime.Length>0)
					{
						strState = FormatDateTime(Convert.ToDateTime(dateTime), 0);
						LPDU2 = FillZero(NumberToHex(6).ToUpper(),4);
					}
				}
				catch
				{
				}
				LPDU2 = LeftToRight(LPDU2);
				this.data = strMID+AID+"70"+LPDU2+strState;
				key=MID.ToString()+"_"+FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "F0", sendBackData))
                        {
                            String sMID = LeftToRight(sendBackData.Substring(12, 4));
                            int num = HexToNum(sMID);
                            if (num > 0)
                            {
                                MasterDateTime = FormatDateTime(sendBackData.Substring(16), 0);
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;  
		}

        /// <summary>
        /// Same pattern as MSTSetTime with command 71 and reply code F1, the reported value
        /// returned through date.
        /// </summary>
        public Int32 MSTSetPDTime(string dateTime, out string date)
        {
            date = "";
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String strState = "";
                String LPDU2 = "0000";
                try
                {
                    if (dateTime.Length > 0)
                    {
                        strState = FormatDateTime(Convert.ToDateTime(dateTime), 0);
                        LPDU2 = FillZero(NumberToHex(6).ToUpper(), 4);
                    }
                }
                catch
                {
                }
                LPDU2 = LeftToRight(LPDU2);
                this.data = strMID + AID + "71" + LPDU2 + strState;
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "F1", sendBackData))
                        {
                            String lENGTH = sendBackData.Substring(12, 4);
                            lENGTH = LeftToRight(lENGTH);
                            int num = HexToNum(lENGTH);
                            if (num > 0)
                            {
                                date = FormatDateTime(sendBackData.Substring(16), 0);
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
                }
                else
                    return MasterLinkSign;
            }
            else
                return LockSign;
        }
        /// <summary>
        /// Variant of MSTSetPDTime that stores the reported value in MasterPDDateTime; the field is
        /// left unchanged when the reply length is zero or an error is returned.
        /// </summary>
        public Int32 TclMSTSetPDTime(string dateTime)
        {
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String strState = "";
                String LPDU2 = "0000";
                try
                {
                    if (dateTime.Length > 0)
                    {
                        strState = FormatDateTime(Convert.ToDateTime(dateTime), 0);
                        LPDU2 = FillZero(NumberToHex(6).ToUpper(), 4);
                    }
                }
                catch
                {
                }
                LPDU2 = LeftToRight(LPDU2);
                this.data = strMID + AID + "71" + LPDU2 + strState;
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "F1", sendBackData))
                        {
                            String lENGTH = sendBackData.Substring(12, 4);
                            lENGTH = LeftToRight(lENGTH);
                            int num = HexToNum(lENGTH);
                            if (num > 0)
                            {
                                MasterPDDateTime = FormatDateTime(sendBackData.Substring(16), 0);
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
                }
                else
                    return MasterLinkSign;
            }
            else
                return LockSign;  
        }

		/// <param name="Command">TCL命令</param>
		/// <param name="reply">返回值</param>
        public Int32 MSTConsole(string Command, out string reply)
        {
            // reply is cleared first so every early return hands back an empty string.
            reply = "";
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
				FCS++;
			    if(FCS>255) FCS=0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String TCL = "";
                String LPDU2 = "0000";
                // A command that is empty or only whitespace is sent with length 0000 and no text.
                // Otherwise the untrimmed command is hex-encoded and the length field takes
                // Command.Length, e.g. "ls -l" gives 5.
                if (Command.Trim().Length > 0)
                {
                    TCL = ByteArrayToHexString(StringToByte(Command));
                    LPDU2 = FillZero(NumberToHex(Command.Length).ToUpper(), 4);
                }
                LPDU2 = LeftToRight(LPDU2);
                // Command 03 is answered with code 83, checked below.
                this.data = strMID + AID + "03" + LPDU2 + TCL;
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "83", sendBackData))
                        {
                            String lENGTH = sendBackData.Substring(12, 4);
                            lENGTH = LeftToRight(lENGTH);
                            int num = HexToNum(lENGTH);
                            if (num > 0)
                            {
                                // Exactly num bytes, num * 2 hex characters, are decoded from
                                // character 16; a reply shorter than that makes Substring throw,
                                // and the catch turns it into ErrorPackage.
                                reply = ByteToString(HexStringToByteArray(sendBackData.Substring(16, num * 2)));
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;
		}
		/// <param name="Command">TCL命令</param>
		public Int32 TclMSTConsole(string Command)
		{
			// Same 03/83 exchange as MSTConsole; the decoded text goes to ReplyCommandName, which
			// keeps its old value when the reply length is zero.
			if(LockStatus.ToString()=="0")
			{
				if(MID == 0)  return NoMasterID;
				InitData();
				FCS++;
				if(FCS>255) FCS=0;
				String AID = NumberToHex(FCS).ToUpper();
				String strMID = FillZero(NumberToHex(MID).ToUpper(),8);
				String TCL = "";
				String LPDU2 = "0000";
				if(Command.Trim().Length>0)
				{
					TCL = ByteArrayToHexString(StringToByte(Command));
					LPDU2 = FillZero(NumberToHex(Command.Length).ToUpper(),4);
				}
				LPDU2 = LeftToRight(LPDU2);
				data=strMID+AID+"03"+LPDU2+TCL;
				key=MID.ToString()+"_"+FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string sendBackData = SendData();
                if (isCancelVoid) return CancelSign;
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "83", sendBackData))
                        {
                            String lENGTH = sendBackData.Substring(12, 4);
                            lENGTH = LeftToRight(lENGTH);
                            int num = HexToNum(lENGTH);
                            if (num > 0)
                            {
                                ReplyCommandName = ByteToString(HexStringToByteArray(sendBackData.Substring(16, num * 2)));
                            }
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                    return SuccessSign;
				}
				else
					return MasterLinkSign; 
			}
			else
				return LockSign;
		}

        public Int32 AddDevice(out UInt32 deviceID)
        {
            int i = 0;
            // deviceID stays 0 on every path except a matching C8 reply that parses.
            deviceID = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;

                FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                // The request is command 48 followed by eight zero characters; no payload is sent,
                // and InitData is not called first.
                this.data = strMID + AID + "4800000000";
                key = MID.ToString() + "_" + FCS.ToString();
                // No cancel checks surround this exchange, so isCancelVoid does not end it.
                string sendBackData = SendData();
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "C8", sendBackData))
                        {
                            // Characters 12 to 19 of the reply hold the new ID, reordered by
                            // LeftToRight. If HexToNum yields a negative int, Convert.ToUInt32
                            // throws OverflowException and the catch returns ErrorPackage.
                            i = HexToNum(LeftToRight(sendBackData.Substring(12, 8)));
                            deviceID = Convert.ToUInt32(i);
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                }
                else
                    return MasterLinkSign; 
            }
            else
                return LockSign;
            return SuccessSign;
        }

        public Int32 TclAddDevice()
        {
            int i = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                // AddDeviceID is reset before the exchange so any failure leaves it at 0 instead
                // of a previous device's ID.
                AddDeviceID = 0;
                FCS++;
                if (FCS > 255) FCS = 0;
                String AID = NumberToHex(FCS).ToUpper();
                String strMID = FillZero(NumberToHex(MID).ToUpper(), 8);
                this.data = strMID + AID + "4800000000";
                key = MID.ToString() + "_" + FCS.ToString();
                string sendBackData = SendData();
                if (sendBackData.Length > 0)
                {
                    try
                    {
                        if (CheckMID(strMID, AID, "C8", sendBackData))
                        {
                            i = HexToNum(LeftToRight(sendBackData.Substring(12, 8)));
                            AddDeviceID = Convert.ToUInt32(i);
                        }
                        else
                            return ErrorPackage(sendBackData);
                    }
                    catch
                    {
                        return ErrorPackage(sendBackData);
                    }
                }
                else
                    return MasterLinkSign; 
            }
            else
                return LockSign;
            return SuccessSign;
        }

        /// <summary>
        /// Decodes a packed hex record into string slots of values, driven by the flag characters
        /// of OPT and by CMD. values needs at least 19 elements because slots 3 to 18 are written;
        /// slots 0 to 2 are left untouched.
        /// </summary>
        public void OPTString(string OPT, string Values, string CMD, ref string[] values)
        {
            // All output slots are blanked first, so a field whose flag is off, or that this CMD
            // never sets, reads as an empty string.
            values[3] = "";
            values[4] = "";
            values[5] = "";

            values[6] = "";
            values[7] = "";
            values[8] = "";
            values[9] = "";

            values[10] = "";
            values[11] = "";

            values[12] = "";
            values[13] = "";
            values[14] = "";
            values[15] = "";
            values[16] = "";
            values[17] = "";
            values[18] = "";
            // OPT is padded to 16 characters; only positions 8 to 15 are inspected as flags, and
            // any character other than '0' means that field is present in Values.
            OPT = FillZero(OPT, 16);
            //设置值
            
            char[] charArray = OPT.ToCharArray();
            // For CMD 94, fields are consumed from the front of Values in fixed order: 12
            // characters of date-time, 8 of seconds, 4 of milliseconds, 4 of total count, 2 each
            // under flags 12 to 14, and 4 under flag 15. With only flags 8 and 12 set, Values
            // needs 12 + 4 + 2 = 18 characters.
            if(CMD=="94")
            {
                if (charArray[8] != '0')
                {
                    String DateTimeV = Values.Substring(0, 12);
                    values[3] = FormatDateTime(DateTimeV, 0);
                    Values=Values.Substring(12);
                }
                if (charArray[9] != '0')
                {
                    String Seconds1 = LeftToRight(Values.Substring(0, 8));
                    values[4] = HexToNum(Seconds1).ToString();
                    Values = Values.Substring(8);
                }
                if (charArray[10] != '0')
                {
                    String MilliSeconds1 = LeftToRight(Values.Substring(0, 4));
                    values[5] = HexToNum(MilliSeconds1).ToString();
                    Values = Values.Substring(4);
                }

                // The total count has no flag of its own and is always read, so Values must still
                // hold at least four characters here or Substring throws.
                String TotalCount1 = LeftToRight(Values.Substring(0, 4));
                values[6] = HexToNum(TotalCount1).ToString();
                Values = Values.Substring(4);
                if (charArray[12] != '0')
                {
                    String AvailableCount1 = Values.Substring(0, 2);
                    values[7] = HexToNum(AvailableCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[13] != '0')
                {
                    String StructCount1 = Values.Substring(0, 2);
                    values[8] = HexToNum(StructCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[14] != '0')
                {
                    String BitCount1 = Values.Substring(0, 2);
                    values[9] = HexToNum(BitCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[15] != '0')
                {
                    // Flag 15 covers two one-byte fields read back to back: new devices into slot
                    // 10 and deleted devices into slot 11.
                    String NewDevice1 = Values.Substring(0, 2);
                    values[10] = HexToNum(NewDevice1).ToString();
                    Values = Values.Substring(2);
                    String DeleteDevice1 = Values.Substring(0, 2);
                    values[11] = HexToNum(DeleteDevice1).ToString();
                }
            }
            else if(CMD=="92")
            {
                // CMD 92 matches 94 except that no total count is read, so values[6] stays empty
                // and each later field starts four characters earlier.
                if (charArray[8] != '0')
                {
                    String DateTimeV = Values.Substring(0, 12);
                    values[3] = FormatDateTime(DateTimeV, 0);
                    Values = Values.Substring(12);
                }
                if (charArray[9] != '0')
                {
                    String Seconds1 = LeftToRight(Values.Substring(0, 8));
                    values[4] = HexToNum(Seconds1).ToString();
                    Values = Values.Substring(8);
                }
                if (charArray[10] != '0')
                {
                    String MilliSeconds1 = LeftToRight(Values.Substring(0, 4));
                    values[5] = HexToNum(MilliSeconds1).ToString();
                    Values = Values.Substring(4);
                }
               
                if (charArray[12] != '0')
                {
                    String AvailableCount1 = Values.Substring(0, 2);
                    values[7] = HexToNum(AvailableCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[13] != '0')
                {
                    String StructCount1 = Values.Substring(0, 2);
                    values[8] = HexToNum(StructCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[14] != '0')
                {
                    String BitCount1 = Values.Substring(0, 2);
                    values[9] = HexToNum(BitCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[15] != '0')
                {
                    String NewDevice1 = Values.Substring(0, 2);
                    values[10] = HexToNum(NewDevice1).ToString();
                    Values = Values.Substring(2);
                    String DeleteDevice1 = Values.Substring(0, 2);
                    values[11] = HexToNum(DeleteDevice1).ToString();
                }
            }
            else if (CMD == "91")
            {
                // CMD 91 reads the total count like 94, but under flag 15 only the new-device
                // byte, so values[11] stays empty.
                if (charArray[8] != '0')
                {
                    String DateTimeV = Values.Substring(0, 12);
                    values[3] = FormatDateTime(DateTimeV, 0);
                    Values = Values.Substring(12);
                }
                if (charArray[9] != '0')
                {
                    String Seconds1 = LeftToRight(Values.Substring(0, 8));
                    values[4] = HexToNum(Seconds1).ToString();
                    Values = Values.Substring(8);
                }
                if (charArray[10] != '0')
                {
                    String MilliSeconds1 = LeftToRight(Values.Substring(0, 4));
                    values[5] = HexToNum(MilliSeconds1).ToString();
                    Values = Values.Substring(4);
                }
                
                String TotalCount1 = LeftToRight(Values.Substring(0, 4));
                values[6] = HexToNum(TotalCount1).ToString();
                Values = Values.Substring(4);
                if (charArray[12] != '0')
                {
                    String AvailableCount1 = Values.Substring(0, 2);
                    values[7] = HexToNum(AvailableCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[13] != '0')
                {
                    String StructCount1 = Values.Substring(0, 2);
                    values[8] = HexToNum(StructCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[14] != '0')
                {
                    String BitCount1 = Values.Substring(0, 2);
                    values[9] = HexToNum(BitCount1).ToString();
                    Values = Values.Substring(2);
                }
                if (charArray[15] != '0')
                {
                    String NewDevice1 = Values.Substring(0, 2);
                    values[10] = HexToNum(NewDevice1).ToString();
                    Values = Values.Substring(2);
                }
            }
            else if ((CMD == "99") || (CMD == "9A"))
            {
                //最近删除设备
                String Delete1 = LeftToRight(Values.Substring(0, 8));
                // For CMD 99 and 9A the OPT flags are ignored: the first 8 characters, reordered
                // by LeftToRight, become slot 14 and the next 2 become slot 15; any other CMD
                // leaves every slot blank.
                values[14] = HexToNum(Delete1).ToString();
                Values = Values.Substring(8);
                String Count = LeftToRight(Values.Substring(0, 2));
                values[15] = HexToNum(Count).ToString();
                Values = Values.Substring(2);

            }
        }
    }
}

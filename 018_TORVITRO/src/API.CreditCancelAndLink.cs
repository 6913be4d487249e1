/*
 * Sends the commands that read and cancel stored credit records on a master unit over a serial or
 * network link, and holds the shared link state and hex helpers those commands use. Each command
 * checks LockStatus and MID, advances the FCS byte, builds a hex frame in data (ID, FCS, command
 * byte, then fields low byte first), sets key and calls SendData. SendData adds a CRC and SLIP
 * framing, sends, and runs ReceiveData on a thread, whose ReceiveSplit checks a complete reply and
 * stores it in hashTable under key. The command then matches ID, FCS and reply code with CheckMID,
 * and returns 0 or a negative code.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO.Ports;

namespace TORVITRO
{
    public partial class API : iAPI
    {
        #region Public_DLL
        /// <summary>
        /// Reads one stored credit record chosen by position. With MID 0x12345678, FCS going from 4
        /// to 5 and Pos 3, data becomes "12345678" "05" "25" "0300" "0000": the position is padded
        /// to four hex digits and byte-swapped to low byte first, and the trailing "0000" fills the
        /// serial field this command leaves unused. It returns 0, LockSign, NoMasterID, CancelSign,
        /// MasterLinkSign on an empty reply, or the code ErrorPackage derives from the reply.
        /// </summary>
        public int PDReadCreditPosition(ushort Pos, string savePath)
        {
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                // LockStatus is 1 while SendData holds the link, so a command issued during an
                // exchange is refused here and does not overwrite data and key mid-exchange.
                return LockSign;
            }
            // A zero MID is refused before FCS is advanced, so a rejected call leaves the sequence
            // counter unchanged.
            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string position;
            string serial;
            string receiveValue;
            InitData();
            // FCS is advanced before each request and wraps from 255 to 0, so it always fits the
            // two hex digits NumberToHex gives; the sequence runs 1, 2, … 255, 0, 1.
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            // The ID is written most significant byte first here; CheckCRC later byte-swaps these
            // eight characters before framing, and CheckMID swaps the reply's ID back before
            // comparing it with this string.
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            position = FillZero(NumberToHex((int)(Pos)).ToUpper(), 4);
            serial = "0000";
            position = LeftToRight(position);
            data = MasterID + fcs + "25" + position + serial;
            // key uses the decimal MID and FCS, e.g. "305419896_5"; ReceiveSplit stores the
            // verified reply under it and SendData looks it up there, so it must be set before
            // SendData runs.
            key = MID + "_" + FCS;
            // Cancel is checked on both sides of the exchange; a cancel raised during SendData
            // makes it return "", and the second check turns that into CancelSign instead of
            // MasterLinkSign.
            if(isCancelVoid)//测试是否取消
            		return CancelSign;
            receiveValue = SendData();
            if (isCancelVoid)//测试是否取消
            		return CancelSign;
            // SendData returns "" when the link was busy, when no verified reply arrived in any
            // attempt, or when the exchange was cancelled; outside a cancel all of these end as
            // MasterLinkSign.
            if (receiveValue.Length > 0)
            {
                // CheckMID reads characters up to index 12, so a reply shorter than that throws
                // and lands in the outer catch, which reports the ErrorPackage code.
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "A5", receiveValue))
                    {
                        // XmlPD receives the verified reply together with savePath; any exception
                        // it raises is reported through ErrorPackage with the same reply.
                        try
                        {
                            XmlPD(receiveValue,savePath);
                        }
                        catch
                        {
                            return this.ErrorPackage(receiveValue);
                        }
                    }
                    else
                    {
                        // A mismatch in ID, FCS or reply code, such as a reply meant for an
                        // earlier request, goes to ErrorPackage and is never counted as success.
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            
            }
            return SuccessSign;
        }

        /// <summary>
        /// Same exchange as PDReadCreditPosition but selects the record by serial: request code
        /// "26" with the serial in the first field and "0000" in the second, and the reply must
        /// carry "A6". Each request code in this file is answered by the code 0x80 higher (25/A5,
        /// 26/A6, 29/A9, 2A/AA, 2B/AB).
        /// </summary>
        public int PDReadCreditSerial(ushort Ser, string savePath)
        {
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string serial;
            string position;
            string receiveValue;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            // Ser 0x0102 becomes "0102" and then "0201", low byte first, the same order in which
            // reply fields are read back.
            serial = FillZero(NumberToHex((int)(Ser)).ToUpper(), 4);
            position = "0000";
            serial = LeftToRight(serial);
            data = (MasterID + fcs + "26" + serial + position);
            key = MID + "_" + FCS;
            if(isCancelVoid)//测试是否取消
            		return CancelSign;
            receiveValue = SendData();
            if (isCancelVoid)//测试是否取消
            		return CancelSign;
            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "A6", receiveValue))
                    {
                        try
                        {
                            XmlPD(receiveValue,savePath);
                        }
                        catch
                        {
                            return this.ErrorPackage(receiveValue);
                        }
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }

        /// <summary>
        /// Cancels credit records described by an XML string and reports two counts from the reply.
        /// The frame body comes from XmlPDSet with command value 0x29 (HexToNum("29") gives 41); an
        /// exception or an empty result there returns ParameterSign before anything is sent. The
        /// out values are zeroed first, so every early return leaves them at 0.
        /// </summary>
        public int PDCancelCreditOption(string xmlStr, out int CancelNum, out int LeaveNum)
        {
            CancelNum = 0;
            LeaveNum = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            if (MID == 0)
            {
                return NoMasterID;
            }

            string fcs;
            string MasterID;
            string dataInfo;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            dataInfo = "";

            try
            {
                // XmlPDSet receives the command as a number; the first ten characters of its
                // result are discarded and replaced below.
                dataInfo = XmlPDSet(HexToNum("29"), xmlStr);
            }
            catch
            {
                return ParameterSign;
            }

            if (dataInfo.Length <= 0)
            {
                return ParameterSign;
            }
            // The first ten characters of the XmlPDSet result are replaced by this call's MasterID
            // (8 characters) and fcs (2), so the frame carries the current counter and ID; the
            // rest, from the command byte on, is sent as XmlPDSet built it.
            data = (MasterID + fcs + dataInfo.Substring(10));

            key = MID + "_" + FCS;

            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "A9", receiveValue))
                    {

                        // After CRC removal the reply holds 8 ID, 2 FCS and 2 command characters,
                        // then 16-bit fields low byte first. Characters 12–15 "0500" become
                        // "0005", which gives 5 cancelled; characters 16–19 give the remaining
                        // count the same way.
                        CancelNum = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        // A reply shorter than 20 characters throws in Substring and is reported
                        // through ErrorPackage; by then CancelNum may already hold the first
                        // count.
                        LeaveNum = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }

        /// <summary>
        /// Variant of PDCancelCreditOption that leaves its two counts in the public fields
        /// CancelNumber and LeaveNumber instead of out parameters. Both are reset to 0 at entry, so
        /// a failed call never shows an earlier call's counts.
        /// </summary>
        public int TclPDCancelCreditOption(string xmlStr)
        {
            CancelNumber = 0;
            LeaveNumber = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }

            if (MID == 0)
            {
                return NoMasterID;
            }

            string fcs;
            string MasterID;
            string dataInfo;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            dataInfo = "";

            try
            {
                dataInfo = XmlPDSet(HexToNum("29"), xmlStr);
            }
            catch
            {
                return ParameterSign;
            }

            if (dataInfo.Length <= 0)
            {
                return ParameterSign;
            }
            // As in PDCancelCreditOption, the first 10 characters of the XmlPDSet output are
            // replaced by the live MID and FCS.
            data = (MasterID + fcs + dataInfo.Substring(10));

            key = MID + "_" + FCS;

            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "A9", receiveValue))
                    {

                        // Same field offsets as PDCancelCreditOption; the values stay in these
                        // fields until the next call of a Tcl method resets them.
                        CancelNumber = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        LeaveNumber = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }

        /// <summary>
        /// Cancels Num records starting at position Pos with request "2A" and reads the cancelled
        /// and remaining counts from the "AA" reply. Pos 16 and Num 2 give the fields "1000" and
        /// "0200": each is padded to four hex digits ("0010", "0002") and byte-swapped.
        /// </summary>
        public int PDCancelCreditBatch(ushort Pos, ushort Num, out int CancelNum, out int LeaveNum)
        {
            CancelNum = 0;
            LeaveNum = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }

            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string position;
            string number;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            // A ushort fits in four hex digits, so FillZero only pads here; 65535 gives "FFFF".
            position = FillZero(NumberToHex((int)(Pos)).ToUpper(), 4);
            number = FillZero(NumberToHex((int)(Num)).ToUpper(), 4);
            position = LeftToRight(position);
            number = LeftToRight(number);
            data = MasterID + fcs + "2A" + position + number;
            key = MID + "_" + FCS;

            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "AA", receiveValue))
                    {
                        CancelNum = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        LeaveNum = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }
        /// <summary>
        /// Builds the same frame as PDCancelCreditBatch but leaves the counts in CancelNumber and
        /// LeaveNumber, which are zeroed first.
        /// </summary>
        public int TclPDCancelCreditBatch(ushort Pos, ushort Num)
        {
            CancelNumber = 0;
            LeaveNumber = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }

            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string position;
            string number;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            position = FillZero(NumberToHex((int)(Pos)).ToUpper(), 4);
            number = FillZero(NumberToHex((int)(Num)).ToUpper(), 4);
            position = LeftToRight(position);
            number = LeftToRight(number);
            data = MasterID + fcs + "2A" + position + number;
            key = MID + "_" + FCS;

            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "AA", receiveValue))
                    {
                        CancelNumber = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        LeaveNumber = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }
        /// <summary>
        /// Cancels by serial with request "2B". The serial goes in the first field, held in the
        /// local called position, and the second field is sent as "0000". The counts come from the
        /// "AB" reply at the same offsets as in the other cancel commands.
        /// </summary>
        public int PDcancelCreditSerial(ushort Ser, out int CancelNum, out int LeaveNum)
        {
            CancelNum = 0;
            LeaveNum = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }

            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string position;
            string serial;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            position = FillZero(NumberToHex((int)(Ser)).ToUpper(), 4);
            serial = "0000";
            position = LeftToRight(position);
            
            data = (MasterID + fcs + "2B" + position + serial);
            key = MID + "_" + FCS;
            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "AB", receiveValue))
                    {
                        CancelNum = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        LeaveNum = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);                        
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }
        /// <summary>
        /// Field-storing variant of PDcancelCreditSerial; any failure leaves CancelNumber and
        /// LeaveNumber at 0.
        /// </summary>
        public int TclPDcancelCreditSerial(ushort Ser)
        {
            CancelNumber = 0;
            LeaveNumber = 0;
            //如果锁定了，返回Lock错误码
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }

            if (MID == 0)
            {
                return NoMasterID;
            }
            string fcs;
            string MasterID;
            string position;
            string serial;
            InitData();
            FCS++;
            if (FCS > 255)
            {
                FCS = 0;
            }
            fcs = NumberToHex(FCS).ToUpper();
            MasterID = FillZero(NumberToHex(MID).ToUpper(), 8);
            position = FillZero(NumberToHex((int)(Ser)).ToUpper(), 4);
            serial = "0000";
            position = LeftToRight(position);
            data = MasterID + fcs + "2B" + position + serial;
            key = MID + "_" + FCS;

            if(isCancelVoid)//测试是否取消
            		return CancelSign;

            string receiveValue = SendData();

            if (isCancelVoid)//测试是否取消
            		return CancelSign;

            if (receiveValue.Length > 0)
            {
                try
                {
                    //比较MasterID,FCS,CmdType
                    if (CheckMID(MasterID, fcs, "AB", receiveValue))
                    {
                        CancelNumber = HexToNum(LeftToRight(receiveValue.Substring(12, 4)));
                        LeaveNumber = HexToNum(LeftToRight(receiveValue.Substring(16, 4)));
                    }
                    else
                    {
                        return this.ErrorPackage(receiveValue);
                    }
                }
                catch
                {
                    return ErrorPackage(receiveValue);
                }
            }
            else
            {
                return MasterLinkSign;
            }
            return SuccessSign;
        }
        #endregion Public_DLL

				public string xmlrt = "";

				/// <summary>
				/// Holds verified reply packets keyed by "MID_FCS". ReceiveSplit adds entries on
				/// the receive thread and SendData removes the entry it takes, so an entry normally
				/// lives only between those two steps.
				/// </summary>
				public Hashtable hashTable = new Hashtable();
				/// <summary>
				/// Copies of the values passed to HLComportSet and HLNetWorkSet; the link objects
				/// receive their own values from those calls.
				/// </summary>
				public string Port = "";
				public string StopBits = "";
				public string Parity = "";
				public string Ip = "";
				public int BaudRate = 0;
				public int DataBits = 0;
				public int NTPort = 0;
				public string ApiSignNumber = "";
				public bool isReading = false;



        #region 系统变量
        /// <summary>
        /// Follows the outcome of the latest HLOpen or HLClose; HLOpen runs on every send attempt,
        /// so this reflects the most recent attempt.
        /// </summary>
        public bool isConnected = false;
        public bool isAllowLink = true;
        public bool isAllowRead = true;
        /// <summary>
        /// 1 selects the terminal (serial) link and 2 the network link. HLModeSet accepts only
        /// these, and with any other value HLOpen fails, so nothing is sent.
        /// </summary>
        public int ConnectMode = 1;
				internal Terminal terminal = new Terminal();
				internal NetWork network = new NetWork();
				/// <summary>
				/// Request sequence byte shared by all commands. CheckFCS compares a reply's FCS
				/// with the current value, so the value must not change between a send and its
				/// reply.
				/// </summary>
				internal int FCS = 0;

        /// <summary>
        /// Master ID of up to eight hex digits; every command refuses to run while it is 0.
        /// </summary>
        public uint MID = 0;
        public uint DID = 0;
        /// <summary>
        /// SendData stops only when SendTimes exceeds this value, so with 3 a request is sent at
        /// most four times.
        /// </summary>
        internal int RetryTimes = 3;
        
        public int DeviceType = 0;
				internal int WorkMode = 0;
				internal string ConfigFilePath = "";
        internal string DBConnectionString = "";
        //程序接口函数返回值状态信息
        internal string[] ReturnValues = new string[19];

        //按字节接收数据
        internal int receiveTimes = 120;//收到数据中断就发送的次数

        /// <summary>
        /// Attempt counter for the current SendData call, reset when it starts and by
        /// ExecuteCancel.
        /// </summary>
        internal int SendTimes = 0;
        /// <summary>
        /// Milliseconds SendData sleeps between checks of isEndReceive.
        /// </summary>
        internal int sleepSendTime = 20;//发送超时时间上限
        /// <summary>
        /// Milliseconds ReceiveData sleeps before each read; with receiveTimes at 120 this adds up
        /// to about 1.2 s of sleep per attempt, plus read time.
        /// </summary>
        internal int sleepReceiveTime = 10;//接收超时时间上限

        /// <summary>
        /// Receive buffer of hex text. ReceiveData appends to it and ReceiveSplit consumes it;
        /// inside SendData a local variable with the same name shadows it.
        /// </summary>
        internal string ReceiveValue = "";//主机接收的数据

        //哈希表中存放的关键字

        internal string key = "";//设备地址+“_”+FCS默认情况两者均为0

        //发送数据
        internal string data = "";

        /// <summary>
        /// Boxed int compared through ToString: 1 while SendData owns the link, 0 otherwise. The
        /// normal and cancel exits of SendData, and ExecuteCancel, set it back to 0.
        /// </summary>
        internal object LockStatus = 0;//0表示API接口处于空闲，1表示API接口忙碌
        /// <summary>
        /// ReceiveData sets this to release SendData's wait loop, and SendData clears it before the
        /// next attempt.
        /// </summary>
        internal bool isEndReceive = false;//表示是否结束接受设备回应的标志
        internal int MaxPackageLength = 200;//最大接收数据包
        internal int MaxDeviceNum = 2048;//每采集配置包最大设备数
        internal int MaxProductNum = 2048;//每产品配置包最大设备数
        
        /// <summary>
        /// Polled throughout SendData, ReceiveData and each command. ExecuteCancel does not clear
        /// it, and nothing in these methods does, so once set, later commands also return
        /// CancelSign.
        /// </summary>
        internal bool isCancelVoid = false;//是否取消，放弃当前操作

				/// <summary>
				/// Progress text ("Send Data", "Sent", "Receive Data", "Received" or "Cancel"),
				/// overwritten as the exchange proceeds.
				/// </summary>
				internal string StatusReport = "";//当前报告的状态

				/// <summary>
				/// Poll count of the current ReceiveData run, compared against receiveTimes.
				/// </summary>
				internal int receiveTime = 0;//当前接收次数
				
        internal string EepromDATA = "";//EEPROM数据(Hex存储)
        internal int MaxPackageNum = 0;
        internal int CurrentPackageNum = 0;
        //初始最大
        internal int UnknownPackageNum = 100000;

        internal string PackageType = "";
        //是否正在进行文件操作
        internal bool isOperateFile = false;
        //是否正在对设备的某一操作
        internal bool isOperateDevice = false;
        
        //成功
        internal int SuccessSign = 0;
        //统一失败
        internal int FailedSign = -1;
        //是否取消
        internal int CancelSign = -2;
        //参数错误
        internal int ParameterSign = -3;
        //参数过大
        internal int OverflowSign = -4;
        //操作文件失败
        internal int OperateFileSign = -5;
        //设备忙碌
        internal int DeviceBusySign = -6;
        //没有主机ID
        internal int NoMasterID = -7;
        //未查到该DevID
        internal int DidNotFoundSign = -8;
        //未完成主机配置
        internal int NoDeviceTypeSign = -9;
        //硬件故障
        internal int HardWareSign = -10;
        //数据库错误
        internal int DataBaseSign = -11;
        //没有记录
        internal int NoRecordSign = -12;
        //MASTER通信错误
        internal int MasterLinkSign = -20;
        //设备通信错误
        internal int DeviceLinkSign = -21;
        //MASTER重试错误
        internal int MasterRetrySign = -22;
        //设备重试错误
        internal int DeviceRetrySign = -23;
        //命令无响应（命令字错误）
        internal int CommandSign = -25;
        //应答的有效数据为空
        internal int EmptySign = -26;
        //文件已存在
        internal int FileExistSign = -27;
        //已被锁定(需等待)
        internal int LockSign = -30;
        //XML文件错误
        internal int XmlConfigSign = -40;
        //已进入验证状态
        internal int VerifySign = -50;
        //EEPROM数据错误
        internal int EepromSign = -60;
        //HASH错误
        internal int HashSign = -80;
        //HASH错误
        internal int MoreHashSign = -90;

        //与服务器交互错误码
        //从服务器中获取数据失败
        internal int AccessDataSign = -201;
        //从服务器中获取表失败
        internal int AccessTableSign = -200;
        //从服务器中获取文件失败
        internal int AccessFileSign = -100;
        //保存数据到数据库失败
        internal int ToDataBaseFailedSign = -300;
        //现金投币器新增设备Id
        public uint AddDeviceID = 0;
        //现金投币器记录池大小
        public int RecordPour = 0;
        //现金投币器记录容量
        public int RecordInfo = 0;
        //压币器存币金额
        public int CreditNumber = 0;
        //压币器最大存币金额
        public int CreditMaxNumber = 0;
        //取消数量
        public int CancelNumber = 0;
        //剩余货币数量
        public int LeaveNumber = 0;

        //获取主机时间
        public string MasterDateTime = "";

        //获取主机PDVD态时间
        public string MasterPDDateTime = "";
        
        //命令字答复的命令名
        public string ReplyCommandName = "";
        #endregion 系统变量


        /// <summary>
        /// Kind of database connection held in DatabaseConnection, which defaults to ODBC.
        /// </summary>
        public enum ConnectionType
        {
            OLEDB = 0,
            ODBC = 1
        }
        /// <summary>
        /// Set by a successful HLClose; nothing in this class clears it.
        /// </summary>
        private bool isHLClose = false;
        public ConnectionType DatabaseConnection = ConnectionType.ODBC;

        public bool AccessSign = false;

        #region 构造析构
        public API()
        {
        }
        #endregion 构造析构

        #region 连接方式
        /// <summary>
        /// 设置连接方式
        /// </summary>
        /// <param name="Mode">1表示串口，2表示网络</param>
        /// <returns>成功返回0，参数错误-3</returns>
        public int HLModeSet(int Mode)
        {
            // Any value other than 1 or 2 leaves ConnectMode as it was.
            if (Mode == 1 || Mode == 2)
            {
                ConnectMode = Mode;
                return SuccessSign;
            }
            return ParameterSign;
        }
        #endregion 连接方式

        #region 串口
        /// <summary>
        /// 采用ComPort的方式连接主机，可连接的主机模式为串口模式
        /// </summary>
        /// <param name="portName">串口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="dataBits">数据位</param>
        /// <param name="stopBits">停止位</param>
        /// <param name="parity">校验位</param>
        /// <returns>成功返回0，失败返回-1</returns>
        public int HLComportSet(string portName, int baudRate, int dataBits,
                                             string stopBits, string parity)
        {
						bool isOpen = terminal.SetPort(portName, baudRate,
																										dataBits, stopBits, parity);
						// The settings are recorded in these fields whether or not SetPort reports
						// success.
						Port = portName;
						BaudRate = baudRate;
						DataBits = dataBits;
						StopBits = stopBits;
						Parity = parity;
            if (isOpen)
            {
                return SuccessSign;
            }
            else
            {
                return FailedSign;
            }
        }
        #endregion  #连接参数设置#


        #region 网络
        /// <summary>
        /// 前台用于网络连接的设置
        /// </summary>
        /// <param name="ip">主机IP</param>
        /// <param name="port">主机端口</param>
        /// <param name="timeout">超时时间</param>
        /// <returns>成功返回0，失败返回-1</returns>
        public int HLNetWorkSet(string ip, int port, int timeout)
        {
						// Ip and NTPort are recorded before SetNetWork runs, so they hold the
						// requested values even when it fails.
						Ip = ip;
						NTPort = port;
            //网络设置调用
						bool isOpen = network.SetNetWork(ip, port, timeout);
            if (isOpen)
            {
                return SuccessSign;
            }
            else
            {
                return FailedSign;
            }
        }
        #endregion

        #region 打开关闭

        /// <summary>
        /// 打开已经设置好的连接通道（串行口、网络）
        /// </summary>
        /// <returns>成功返回0，失败返回-1</returns>
        public int HLOpen(int flag)
        {
            bool rt = false;
            try
            {
								// Any exception from opening is swallowed and reported as
								// FailedSign, and a ConnectMode other than 1 or 2 also yields
								// false.
								if (ConnectMode == 1)
								{
									// After a successful HLClose, the serial path skips OpenPort
									// and counts as open.
									if (!isHLClose)
									{
				                    rt = terminal.OpenPort();
									}
									else
									{
				                    rt = true;
									}
								}
								else if (ConnectMode == 2)
								{
									rt = network.Open();
								}							
            }
            catch
            {
            }
            //已经连接
            isConnected = rt;
            if (rt)
            {
                return SuccessSign;
            }
            else
            {
                return FailedSign;
            }
        }

        /// <summary>
        /// 关闭已经打开的连接通道（串行口、网络）
        /// </summary>
        /// <returns>成功返回0，失败返回-1</returns>
        public int HLClose(int flag)
        {
            bool rt = false;
            try
            {
								if (ConnectMode == 1)
								{
				                    rt = terminal.Close();
								}
								else if (ConnectMode == 2)
								{
									rt = network.Close();
								}							
            }
            catch
            {
            }
            // A successful close clears isConnected; a failed close sets it, whatever it was
            // before.
            isConnected = !rt;
            if (rt)
            {
                isHLClose = true;
                return SuccessSign;
            }
            else
            {
                return FailedSign;
            }
        }
        #endregion  #打开/关闭方式#


        /// <summary>
        /// 统一取消的执行动作
        /// </summary>
        private void ExecuteCancel()
        {
            // Resets the attempt and poll counters and releases LockStatus. isCancelVoid stays
            // set, so the callers' own cancel checks still see it.
            SendTimes = 0; 
            receiveTime = 0;
            StatusReport = "Cancel";
            LockStatus = 0;
        }

				#region 核心变量
        /// <summary>
        /// 本地发送数据方法
        /// </summary>
        /// <returns>最终从主机返回的有效数据包（UnPackage后类型、FCS、CRC已丢失）</returns>
				private string SendData()
				{
					//发送开始,状态设为锁定
					StatusReport = "Send Data";//结束之后会复位
					// Returns "" when the link is already locked, on cancel, or when no verified
					// reply arrives within the retries, and "config" if GlobalVarible throws.
					string ReceiveValue = "";
					//默认为0
					if (LockStatus.ToString() != "0")
					{

					}
					else
					{
						bool IsSend = false;
						object obj;
						// The monitor is entered on the boxed object LockStatus holds at this
						// moment and exited on that same object in finally, because LockStatus
						// itself is reassigned inside.
						Monitor.Enter(obj = LockStatus);
						try
						{
							LockStatus = 1;
							// Characters 10–11 of data are still the command byte here, because
							// PackageData has not yet swapped or framed the string.
							IsDeviceCMD(data.Substring(10, 2));

							//如果配置出现错误则返回错误信息
							try
							{
								GlobalVarible(false);
							}
							catch
							{
								//并行控制状态
								LockStatus = 0;
								return "config";
							}

							// Framing happens once, so every retry resends the same CRC-and-SLIP
							// frame with the same FCS.
							PackageData();
							if(isCancelVoid)//测试是否取消
							{
									ExecuteCancel();
									LockStatus = 0;
									return "";
							}
							//发送多次
							SendTimes = 0;
							while (true)
							{
									if(isCancelVoid)//测试是否取消
									{
											ExecuteCancel();
											LockStatus = 0;
											return "";
									}
									// The link is reopened before each attempt. If HLOpen fails on
									// the first attempt, IsSend stays false, no receive thread
									// starts, and the attempt counts as failed.
									if(HLOpen(0)==0)
									{
											if (ConnectMode == 1)
												IsSend = terminal.SendData(data);
											else
												IsSend = network.SendData(data);
									}
									if(isCancelVoid)//测试是否取消
									{
											ExecuteCancel();
											LockStatus = 0;
											return "";
									}
									if (IsSend)
									{
											StatusReport = "Sent";
											// Each attempt starts a new receive thread. The wait
											// below polls every sleepSendTime ms until ReceiveData
											// reports success, timeout or cancel.
											Thread receiveDataThread = new Thread(ReceiveData);
											receiveDataThread.Start();
											//等待接收线程结束当前接收
											while (!isEndReceive)
											{
													Thread.Sleep(sleepSendTime);
											}
									}
									// Cleared here so the next attempt's wait loop does not exit
									// at once.
									isEndReceive = false;
									// The verified reply is removed from hashTable, so a later
									// request that reuses this key after FCS wraps cannot find a
									// stale entry.
									if (hashTable.ContainsKey(key))
									{
											ReceiveValue = hashTable[key].ToString();
											hashTable.Remove(key);
											break;
									}
									//是否超过最大发送次数
									SendTimes++;
									
									// With RetryTimes at 3, SendTimes runs from 1 to 4, and the
									// loop gives up only after the fourth failed attempt.
									if (SendTimes > RetryTimes)
									{
											break;
									}
									if (SendTimes != RetryTimes)
									{
											//检测是否为设备错误,如果是则返回设备错误包
											ReceiveValue = CheckErrorPackage(ReceiveValue);
									}
							}
							//安全释放0
							LockStatus = 0;
						}
						finally
						{
							Monitor.Exit(obj);
						}
					}		
					return ReceiveValue;
				}

        /// <summary>
        /// 对当前发送数据进行封包处理
        /// </summary>
        private void PackageData()
        {
            //CRC检验拼接
            data = CheckCRC(data);
            //SLIP封包
            data = Package(data);
        }

        /// <summary>
        /// 成功发出数据包,开始接收并验证
        /// <para>可以在此函数前加锁（保证只有一个线程在接收数据）</para>
        /// 验证成功则将数据包放入哈希表
        /// </summary>
        private void ReceiveData()
        {
            // Runs on its own thread for each send attempt and shares ReceiveValue, hashTable, key
            // and isEndReceive with SendData.
            StatusReport = "Receive Data";
            string rt;
            if(isCancelVoid)//测试是否取消
            {
                ExecuteCancel();			
                // isEndReceive is set even when the run is cancelled before any read, so
                // SendData's wait loop still finishes.
                isEndReceive = true;
            }
            else
            {		
                bool isReceive;
                rt = "";
                receiveTime = 0;//没有接收过数据
                //不停读取
                while (true)
                {
                    // The sleep comes before each read, so the device has time to answer before
                    // the first poll.
                    Thread.Sleep(sleepReceiveTime);

                    if (isCancelVoid)//测试是否取消
                    {
                        // A cancel ends the receive too, so SendData leaves its wait loop.
                        ExecuteCancel();
                        isEndReceive = true;
                        return;
                    }
                    if (ConnectMode == 1)
                    {
                        terminal.ReceiveData(out rt);
                    }
                    else
                    {
                        network.ReceiveData(out rt);
                    }
                    if (isCancelVoid)
                    {
                        ExecuteCancel();
                        isEndReceive = true;
                        return;
                    }
                    //如果rt不为空,将其沉积
                    ReceiveValue += rt.Replace(" ", "");
                    //最先主机返回值进行合法性检测
                    isReceive = ReceiveSplit();
                    //超过接收次数或者接受到
                    receiveTime++;
										// Ending the loop here is what releases SendData's wait
										// loop; every path must set isEndReceive.
										if (hashTable.ContainsKey(key) || receiveTime >= receiveTimes||isReceive)//如果已经成功，则不再接收,或者超时，
                    {                        
                        StatusReport = "Received";
                        isEndReceive = true;
                        return;                        
                    }
                }
            }
        }


			/// <summary>
        /// 检测已接收的数据是否为完整的SLIP包，完整则解包、校验后放入哈希表
        /// </summary>
        /// <returns>如果取得完整包则返回真，否则返回假</returns>
				private bool ReceiveSplit()
				{
					// A complete frame is a buffer that starts with SLIP_END and holds a second
					// SLIP_END at an even character offset, i.e. on a byte boundary of the hex
					// text; the search starts past the first two characters.
					SLIP mySlip = new SLIP();
					//如果没有完整接收则放弃
					if (ReceiveValue.StartsWith(mySlip.SLIP_END))
					{
							// IndexOf gives -1 when no closing delimiter has arrived yet. Then no
							// pos > 0 branch applies, the loop exits after 21 rounds, and the
							// buffer is kept for the next poll.
							int pos = ReceiveValue.IndexOf(mySlip.SLIP_END, 2);
							string tempReceiveValue=ReceiveValue;
							//当不是连续停止符或不是最后一个分割符
							int i = 0;
							while (true)
							{
									i++;
									tempReceiveValue = ReceiveValue.Substring(pos + 2);
									// An odd offset means the match straddles two hex bytes, so
									// the search moves past it. When no more than two characters
									// remain, pos is set to 0 and the partial frame waits for more
									// data.
									if ((pos > 0) && (pos%2 != 0))
									{
											if (tempReceiveValue.Length > 2)
											{
													int netPos = tempReceiveValue.IndexOf(mySlip.SLIP_END);
													if (netPos <= 0)
														netPos = 0;
													pos = pos + netPos + 2;
											}
											else
											{
													pos = 0;
	                        break;
											}
									}
									else if ((pos > 0) && (pos%2 == 0))
									{
											break;
									}
									else if (i > 20)
									{
											break;
									}
							}
							//去掉异常包
							if (pos > 0)
							{
									// The frame runs from the opening delimiter through the two
									// characters at pos; whatever follows stays in ReceiveValue
									// for the next call.
									string receivePacket = ReceiveValue.Substring(0, pos + 2);
									try
									{
										ReceiveValue = ReceiveValue.Substring(pos + 2);
									}
									catch
									{
										//对接收数据字符串置空，否则从第一位开始读取报错
										ReceiveValue="";
									}
									// Each step returns "" on failure and the later steps are
									// skipped, so a frame with a bad CRC or a stale FCS is dropped
									// but still ends this receive.
									receivePacket = UnPackage(receivePacket);
									//检测CRC
									if (receivePacket.Length > 0) receivePacket = UnCheckCRC(receivePacket);
									//检测FCS
									if (receivePacket.Length > 0) receivePacket = CheckFCS(receivePacket);

									//加入哈希表
	                if (receivePacket.Length > 0) hashTable.Add(key, receivePacket);
	                // True is returned even when the frame was dropped. That ends ReceiveData's
	                // loop without a hashTable entry, and SendData counts the attempt as failed.
	                return true;
							}
	            return false;
					}
					else
					{
						// Data that does not begin with SLIP_END is discarded entirely, so a frame
						// must arrive with its opening delimiter at the start of the buffer.
						ReceiveValue = "";
						return false;
					}
				}
		#endregion  #核心变量#

        #region 检验并处理返回数据
        /// <summary>
        /// 检测返回包是否为错误包,如果是错误包则包数据为空
        /// </summary>
        /// <param name="value">终端返回数据</param>
        /// <returns></returns>
        private string CheckErrorPackage(string value)
        {
            string returnValue = value;
            // A packet longer than 16 characters whose command field (characters 10–11) is "81" is
            // reduced to ""; anything else passes unchanged.
            if (value.Length > 16)
            {
                //错误
                if (value.Substring(10, 2) == "81")
                    return "";
            }
            return returnValue;
        }
        
        /// <summary>
        /// 响应主机FCS错误
        /// 如果判断相等，返回哈希表中待用；如果出错返回空
        /// </summary>
        /// <param name="datain">58 01 XX FCS 84-6A CC-CC ...其中FCS预发字符==FCS返回字符</param>
        /// <returns></returns>
        public string CheckFCS(string datain)
        {
            try
            {
                // After CRC removal, characters 8–9 hold the reply's FCS, which must equal the
                // current counter, so a late reply to an earlier request is rejected; any
                // exception also yields "".
                int fcs1 = HexToNum(datain.Substring(8, 2));
                if (fcs1 == FCS)
                    return datain;
                else
                    return "";
            }
            catch
            {
                return "";
            }
            
        }

        /// <summary>
        /// 对返回的16进制字符串中CRC校验位进行检测，如果通过则返回datain前一部分，否则返回空
        /// </summary>
        /// <param name="datain">看起来像XXXXXXXXXX58...XXXX的字符串,其中十六进制数58为返回数据类型，后四位为CRC校验</param>
        /// <returns>十六进制字符串XXXX...XXXXXX,前面字数为datain-4</returns>
        public string UnCheckCRC(string datain)
        {
            if (datain.Length > 4)
            {
                // The last four hex characters are the received CRC, read as a 16-bit number, and
                // the CRC of the preceding bytes must match it; input of four characters or fewer
                // gives "".
                string CRC = datain.Substring(0, datain.Length - 4);

                int countZeroNum = HexToNum(datain.Substring(datain.Length - 4));
                byte[] tt = new byte[CRC.Length];
                CRC16 crc = new CRC16();
                tt = HexStringToByteArray(CRC);
                ushort s = crc.GenCRC16(tt);
                if (Convert.ToInt32(s) == countZeroNum)
                {
                    return CRC;
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// 将字符串(每两个字节一组)从左到右颠倒
        /// </summary>
        /// <param name="datain">类似str1str2str3str4的字符串，其中strn:如2A</param>
        /// <returns></returns>
        public string LeftToRight(string datain)
        {
            // Reverses the order of two-character groups, so "1234ABCD" becomes "CDAB3412". It
            // walks from the last pair to the first; with an odd length the leading character is
            // dropped, so "12345" gives "4523".
            string datainT = datain;
            string datainAns = "";
            for (int ii = datain.Length - 2; ii >= 0; ii -= 2)
            {
                //将str4放入Ans
                datainAns += datainT.Substring(ii, 2);
                //将str1str2str3字符串付给datainT
                datainT = datainT.Substring(0, ii);
            }
            //返回str4str3str2str1的字符串
            return datainAns;
        }

        /// <summary>
        /// 进行CRC检验
        /// </summary>
        /// <param name="datain">需要CRC检验的数据包,类似:0E010802458F03080300020002 </param>
        /// <returns>类似:58060101032A020665E0&lt;/3&gt; </returns>
        public string CheckCRC(string datain)
        {
            // Only the first eight characters (the master ID) are byte-swapped, so the ID goes out
            // low byte first: "12345678…" becomes "78563412…". The CRC is computed over the
            // swapped frame and appended as four hex digits.
            datain = LeftToRight(datain.Substring(0, 8))+datain.Substring(8);

            byte[] tt = new byte[datain.Length];
            CRC16 crc = new CRC16();
            tt = HexStringToByteArray(datain);
            ushort s = crc.GenCRC16(tt);
            string ss = NumberToHex(Convert.ToInt32(s));
            ss = FillZero(ss, 4);//高低位没有变换问题不大
            return datain + ss;
        }

        /// <summary>
        /// 对将要发送的数据包进行SLIP封包
        /// </summary>
        /// <param name="datain">未封包发送的数据包</param>
        /// <returns>封包</returns>
        public string Package(string datain)
        {
            string dataout = "";
            SLIP slip = new SLIP();
            slip.Package(datain, out dataout);
            return dataout;
        }

        /// <summary>
        /// 对响应数据做MID鉴定
        /// </summary>
        /// <param name="MID">主机ID</param>
        /// <param name="FCS">FCS</param>
        /// <param name="CMD">命令字</param>
        /// <param name="CheckValue">待验证数据包</param>
        /// <returns>比较有一个不一致则返回false</returns>
        public bool CheckMID(string MID, string FCS, string CMD, string CheckValue)
        {
            //注意低位和高位的变化
            string id = LeftToRight(CheckValue.Substring(0, 8));
            // The reply's ID is swapped back to most significant byte first before the compare, so
            // it matches MasterID as the commands build it. The compares are case-sensitive, which
            // is why callers upper-case their hex; CheckValue shorter than 12 characters throws.
            string fcs = CheckValue.Substring(8, 2);
            string cmd = CheckValue.Substring(10, 2);
            if (MID != id)
            {
                return false;
            }
            if (FCS != fcs)
            {
                return false;
            }
            if (CMD != cmd)
            {
                return false;
            }
            return true;

        }
        #endregion  #检验并处理返回数据#

        #region 转换
        /// <summary>
        /// 通过在数据包前面添加0，补足位数
        /// </summary>
        /// <param name="datain">数据包</param>
        /// <param name="length">补位数</param>
        /// <returns>补足后的数据包</returns>
        public string FillZero(string datain, int length)
        {
            // Only pads: FillZero("3", 4) gives "0003", while a longer input such as "12345" comes
            // back unchanged.
            if (datain.Length < length)
            {
                int n = length - datain.Length;
                for (int i = 0; i < n; i++)
                    datain = "0" + datain;
            }
            return datain;
        }

        /// <summary>
        /// 将系统时间转化为16进制
        /// </summary>
        /// <param name="date">当前时间</param>
        /// <param name="mode">
        /// 0：转换年月日时分秒
        /// 1：转换年月日
        /// 2：转换时分秒
        /// </param>
        /// <returns>转换好的系统时间</returns>
        public string FormatDateTime(DateTime date, int mode)
        {
            // Each field becomes two hex digits, the year from its last two decimal digits. Mode 2
            // at 10:30:05 gives "0A1E05", and a mode other than 0–2 gives "".
            string year = FillZero(NumberToHex(int.Parse(date.Year.ToString().Substring(2))), 2);
            string month = FillZero(NumberToHex(date.Month), 2);
            string day = FillZero(NumberToHex(date.Day), 2);
            string hour = FillZero(NumberToHex(date.Hour), 2);
            string minute = FillZero(NumberToHex(date.Minute), 2);
            string second = FillZero(NumberToHex(date.Second), 2);
            if (mode == 0)
                return year+month+day+hour+minute+second;
            else if (mode == 1)
                return year + month + day;
            else if (mode == 2)
                return hour + minute + second;
            else
                return "";
        }
          /// <summary>
          /// 格式化日期
          /// </summary>
          /// <param name="date"></param>
          /// <param name="mode"></param>
          /// <returns></returns>
        public string FormatDateTime(string date, int mode)
        {
            // Reverses the hex form: each two-character hex field becomes two decimal digits, so
            // "0A" gives "10". A field the string is too short for stays empty, and modes 0 and 1
            // put "20" before the year.
            string year = "";
            string month = "";
            string day = "";
            string hour = "";
            string minute = "";
            string second = "";
            try
            {
                year = FillZero(HexToNum(date.Substring(0, 2)).ToString(), 2);
                
            }
            catch
            {
            }
            try
            {
                month = FillZero(HexToNum(date.Substring(2, 2)).ToString(), 2);
            }
            catch
            {
            }
            try
            {
                day = FillZero(HexToNum(date.Substring(4, 2)).ToString(), 2);
            }
            catch
            {
            }
            try
            {
                hour = FillZero(HexToNum(date.Substring(6, 2)).ToString(), 2);
            }
            catch
            {
            }
            try
            {
                minute = FillZero(HexToNum(date.Substring(8, 2)).ToString(), 2);
            }
            catch
            {
            }
            try
            {
                second = FillZero(HexToNum(date.Substring(10, 2)).ToString(), 2);
            }
            catch
            {
            }

            if (mode == 0)
                return "20"+year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second;
            else if (mode == 1)
                return "20"+year + "/" + month + "/" + day;
            else if (mode == 2)
                return hour + ":" + minute + ":" + second;
            else
                return "";
        }


        /// <summary>
        /// 字符串数据包解码
        /// </summary>
        /// <param name="datain">用SLIP格式封装的数据包</param>
        /// <returns>解码后的数据包</returns>
        public string UnPackage(string datain)
        {
            string dataout = "";
            SLIP slip = new SLIP();
            slip.UnPackage(datain, out dataout);
            return dataout;
        }

        #region 进制转换
        /// <summary>
        /// 十六进制字符串转十六进制字符数组
        /// </summary>
        /// <param name="s">C9 07 A0 24 95 FF 0E …格式</param>
        /// <returns></returns>
        public byte[] HexStringToByteArray(string s)
        {
            // Spaces are removed first; if an odd number of characters remains, the last Substring
            // throws.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = (byte)Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }
        /// <summary>
        /// Int类型转十六进制格式的字符串
        /// </summary>
        /// <param name="num">整数</param>
        /// <returns></returns>
        public string NumberToHex(int num)
        {
            // "X2" sets a minimum of two digits, not a maximum: 5 gives "05" and 300 gives "12C".
            // Callers that need a fixed width pad with FillZero.
            return num.ToString("X2");
        }

        /// <summary>
        /// UInt类型转十六进制格式的字符串
        /// </summary>
        /// <param name="num">UInt类型数据</param>
        /// <returns></returns>
        public string NumberToHex(uint num)
        {
            return num.ToString("X2");
        }

        /// <summary>
        /// 16进制字符串转整形
        /// </summary>
        /// <param name="hex">二位长的16进制字符串</param>
        /// <returns>转换后的整形</returns>
        public int HexToNum(string hex)
        {
            // Any parse failure returns 0, the same value as a genuine "00", so callers cannot
            // tell bad input from zero.
            try
            {
                return Convert.ToInt32(hex, 16);
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// 字符数组转十六进制字符
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ByteArrayToHexString(byte[] data)
        {
            // Each byte is written as two lowercase digits and a space, then the string is
            // upper-cased and the spaces removed, so {0x0A, 0xFF} gives "0AFF".
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper().Replace(" ", "");
        }

        /// <summary>
        /// 16进制格式字符串转字节
        /// </summary>
        /// <param name="s">XX格式数记，如F3</param>
        /// <returns></returns>
        public byte HexStringToByte(string s)
        {
            s = s.Replace(" ", "");
            // Only the first two characters left after removing spaces are parsed.
            byte b = Convert.ToByte(s.Substring(0, 2), 16);
            return b;
        }

        /// <summary>
        /// 字节转16进制格式的字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ByteToHexString(byte data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Convert.ToString(data, 16).PadLeft(2, '0'));

            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 字符串格式转字符数组
        /// </summary>
        /// <param name="str">用于将字符串转换为字节</param>
        /// <returns></returns>
        public byte[] StringToByte(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }
        /// <summary>
        /// 字符数组转为字符串
        /// </summary>
        /// <param name="b">用于将字节转换为字符串</param>
        /// <returns></returns>
        public string ByteToString(byte[] b)
        {
            return Encoding.ASCII.GetString(b);
        }

        /// <summary>
        /// 其他进制类型之间的转换
        /// </summary>
        /// <param name="value">传进来的字符串</param>
        /// <param name="fromBase">输入数是多少进制</param>
        /// <param name="toBase">转换成多少进制的数</param>
        /// <returns></returns>
        public string ConvertString(string value, int fromBase, int toBase)
        {
            // The value passes through a signed 32-bit int, so it must fit that range, and both
            // bases must be ones Convert accepts (2, 8, 10 or 16).
            int intValue = Convert.ToInt32(value, fromBase);
            return Convert.ToString(intValue, toBase);
        }

        /// <summary>
        /// 获得设备ID类别
        /// </summary>
        /// <param name="Id">设备ID</param>
        /// <returns></returns>
				public int DeviceIdGetType(uint Id)
				{
						// Takes bits 24–28 of the ID: 0x25000001 gives 0x25 & 0x1F = 5.
						// Convert.ToInt32 throws OverflowException for IDs at or above 0x80000000.
						return (Convert.ToInt32(Id) >> 24) & 0x1F;
				}
        #endregion
        #endregion 转换
    }
}

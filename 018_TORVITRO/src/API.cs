/*
 * Implements the request/reply exchanges of a master-and-device link over a hex-string protocol.
 * Each operation that sends a request checks LockStatus and the stored MID/DID, resets
 * per-operation state with InitData, and advances the rolling FCS counter. It then builds the
 * request in the shared data field (usually with key), calls SendData, and checks the reply's
 * echoed FCS and reply code, mapping failures through ErrorPackage. Link.xml supplies retry and
 * tick timing, and DeviceInfoAll.xml supplies each device type's flash layout, which FlashWrite
 * and FlashRead use to move an image page by page while updating the counters APIProcess reports.
 * MID must be set (SyncMaster or SetMasterId), and DeviceType and DID for non-type-1 devices,
 * before reset and flash calls.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace TORVITRO
{
    [Guid("771E602F-6072-43c6-AF55-34DDEE958695")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(iEvents))]

    public partial class API: iAPI
    {
        #region  Judget is master is busy
        /// <summary>
        /// Turns a raw reply string into one of the result codes. "config" maps to XmlConfigSign;
        /// otherwise only a reply whose code at chars 10-11 is "81" carries an error index in chars
        /// 12-15. Any other reply, or an index outside 1..6, gives FailedSign.
        /// </summary>
        public int ErrorPackage(string ErrorCode)
        {
            int answer = FailedSign;
            int index = 0;
            //C1012 58900000 00 0100 5C
            //C1012 58900000 81 0100 A3
            //C101C CF910000 180000 000000 00 0500 950000 0D90ADDF 82

            if (ErrorCode == "config") return XmlConfigSign;
             // A reply of 16 chars or fewer cannot hold the index field, so it falls through to
             // FailedSign; an empty reply passed in from FlashRead ends here too.
             if (ErrorCode.Length > 16)
            {
                if(ErrorCode.Substring(10,2) == "81")
                {
                    // LeftToRight reverses the byte order, so "0500" in the sample comment becomes
                    // 5, which selects DeviceLinkSign.
                    index = HexToNum(LeftToRight(ErrorCode.Substring(12, 4)));
                }
            }
            if(index>0)
            {
                switch(index)
                {
                    case 1 :answer = FailedSign;break;
                    case 2 :answer = CommandSign;break;
                    case 3 :answer = OverflowSign;break;
                    case 4 :answer = OperateFileSign;break;
                    case 5 :answer = DeviceLinkSign;break;
                    case 6 :answer = DeviceBusySign;break;
                }
            }
            return answer;
        }
        #endregion

        /// <summary>
        /// Loads the assembly by the name "TORVITRO" and returns its version as dotted text; a
        /// failed load raises an exception to the caller.
        /// </summary>
        public string Version()
        {
            Assembly assemblyHelloWorld = Assembly.Load("TORVITRO");
            Version curversion = assemblyHelloWorld.GetName().Version;
            return curversion.ToString();
        }
        /// <summary>
        /// Stores the connection string, then hands it to one of two helpers depending on
        /// DatabaseConnection. It returns SuccessSign only if that helper's OpenConnection reports
        /// true.
        /// </summary>
        public int SCDataBaseSet(string ConnectionString)
        {
            DBConnectionString = ConnectionString;
            // The ODBC setting routes to SqlHelper and every other setting to OledbHelper; the
            // same string is used for both the plain and the local-transaction connection.
            if (DatabaseConnection == ConnectionType.ODBC)
            {
                SqlHelper.ConnectionString = ConnectionString;
                SqlHelper.ConnectionStringLocalTransaction = ConnectionString;
                if (SqlHelper.OpenConnection()) return SuccessSign; else return FailedSign;
            }
            else
            {
                OledbHelper.ConnectionString = ConnectionString;
                OledbHelper.ConnectionStringLocalTransaction = ConnectionString;
                if (OledbHelper.OpenConnection()) return SuccessSign; else return FailedSign;
            }
        }
        /// <summary>
        /// Sets the folder that Link.xml and DeviceInfoAll.xml are read from, then loads retry and
        /// tick timing from Link.xml.
        /// </summary>
        public int ConfigDirSet(string configFilePath) //The configuration file Default path
        {
            // An empty path is left empty, so the XML files are then opened by bare file name. A
            // path such as "C:/cfg" becomes "C:\cfg\".
            if (configFilePath.Length > 0)
            {
                configFilePath = configFilePath.Replace("/", "\\");
                #region // Configuration file directory always ends with "\\"
                if (! configFilePath.EndsWith("\\")) //"//":trans meaning
                    configFilePath += "\\";
                #endregion
            }
            try
            {
                // ConfigFilePath is assigned before parsing, so it stays changed even when
                // GlobalVarible throws. A missing file, missing Link root or bad attribute all
                // come back as XmlConfigSign.
                ConfigFilePath = configFilePath;
                GlobalVarible();
                return SuccessSign;            
            }
            catch
            {
                return XmlConfigSign;
            }
        }
        /// <summary>
        /// Sets the cancel flag that the send paths check before and after SendData. It also frees
        /// the API's lock (LockStatus).
        /// </summary>
        public void CancelVoid()
        {
            isCancelVoid= true;
            LockStatus = 0 ;
        }
        #region API status process

        /// <summary>
        /// Called at the start of each request-sending operation to clear progress and status
        /// fields so APIProcess reports only the current operation.
        /// </summary>
        private void InitData()
        {
            // A cancel left over from an earlier CancelVoid also releases the lock here. The flag
            // is then cleared, so a cancel issued before an operation starts does not stop that
            // operation.
            if(isCancelVoid)LockStatus = 0;
            isCancelVoid = false;
            StatusReport = "";
            MaxPackageNum = 0;
            CurrentPackageNum = 0;
            PackageType = "";
            // Restores the default packet length of 200; GlobalVarible(true) can replace it from
            // the Size element.
            MaxPackageLength = 200;
            isOperateFile = false;
            isOperateDevice = false;
        }

        /// <summary>
        /// Builds the progress text "max:current; Status:text". With MaxPackageNum 4,
        /// CurrentPackageNum 2 and no report, it yields "4:2; Status:None".
        /// </summary>
        private string ProcessStatus()
        {
            string answer = " Status:None";           //EN
            if (StatusReport.Length > 0)
            {
                answer = " Status:" + StatusReport;     //EN
            }
            // Counters are shown only once a packet total exists. FlashRead sets the total to
            // UnknownPackageNum, which prints as "Unknown:3; Status:None" after three pages.
            if (MaxPackageNum > 0)
            {
                if (MaxPackageNum == UnknownPackageNum)
                {
                    answer = "Unknown:" + CurrentPackageNum + ";" + answer;
                }
                else
                {
                    answer = MaxPackageNum + ":" + CurrentPackageNum + ";" + answer;
                }
            }
            return answer;
        }
        /// <summary>
        /// Status text for a polling caller, prefixed by PackageType when that names a hash
        /// transfer. While the cancel flag is set, only the cancelled text is given.
        /// </summary>
        public void APIProcess(out string status)
        {
            if (!isCancelVoid)
            {
                if (PackageType == "HashTab")
                    status = "Send HashTab:" + ProcessStatus();   //EN
                else if (PackageType == "HashData")
                    status = "Send HashData:" + ProcessStatus();//EN
                else
                    status = ProcessStatus();
            }
            else
                status = " Status:Canceled";      //EN
        }
        /// <summary>
        /// Same status logic as APIProcess, returned as a value instead of through an out
        /// parameter, with a shorter cancelled text.
        /// </summary>
        public string JallanorAPIProcess()
        {
            if (!isCancelVoid)
            {
                if (PackageType == "HashTab")
                    return "Send HashTab:" + ProcessStatus();   //EN
                else if (PackageType == "HashData")
                    return "Send HashData:" + ProcessStatus();  //EN
                else
                    return ProcessStatus();
            }
            else
                return " Status:Cancel";           //EN
        }
        #endregion

        /// <summary>
        /// Reads packet size or receive wait from Link.xml depending on getPackage. Missing Link
        /// children or attributes raise exceptions.
        /// </summary>
        private void GlobalVarible(bool getPackage)
        {
            XmlDocument xml;
            XmlNode root = null;
            XmlNodeList root_childs = null;
            XmlNode node = null;
            bool isFind = false;
            string Value = "";

            // With getPackage true, the file is read only when a file operation is flagged;
            // ConnectMode 2 selects the Net size attribute, any other mode the Com one.
            if (getPackage)
            {
                if (isOperateFile)
                {
                    xml = new XmlDocument();
                    xml.Load(ConfigFilePath + "Link.xml");
                    root = null;
                    root_childs = null;
                    node = null;
                    root = xml.SelectSingleNode("Link");
                    if (root == null || root.ChildNodes.Count <= 0) throw new Exception("");
                    root_childs = root.ChildNodes;
                    isFind = false;
                    Value = "";
                    node = root.SelectSingleNode("Size");
                    if (node != null)
                    {
                        if (ConnectMode == 2) Value = node.Attributes["Net"].Value;
                        else Value = node.Attributes["Com"].Value;
                        MaxPackageLength = Convert.ToInt32(Value);
                    }
                }
            }
            else
            {
                xml = new XmlDocument();
                xml.Load(ConfigFilePath + "Link.xml");
                root = null;
                root_childs = null;
                node = null;
                root = xml.SelectSingleNode("Link");
                if (root == null || root.ChildNodes.Count <= 0) throw new Exception("");
                root_childs = root.ChildNodes;
                isFind = false;
                Value = "";
                // The Device or Master wait is chosen by isOperateDevice, so IsDeviceCMD must run
                // before this for the right timeout to be picked.
                if (isOperateDevice)
                {
                    node = root.SelectSingleNode("Wait");
                    if (node != null)
                    {
                        Value = node.Attributes["Device"].Value;
                        // The wait is turned into a poll count by integer division by the tick.
                        // For example, a Master wait of 3000 with sleepReceiveTime 100 gives
                        // receiveTimes 30, and a tick of 0 raises DivideByZeroException.
                        receiveTimes = Convert.ToInt32((Convert.ToInt32(Value) / sleepReceiveTime));
                    }
                }
                else
                {
                    node = root.SelectSingleNode("Wait");
                    if (node != null)
                    {
                        Value = node.Attributes["Master"].Value;
                        receiveTimes = Convert.ToInt32((Convert.ToInt32(Value) / sleepReceiveTime));
                    }
                }
            }
        }

        /// <summary>
        /// Loads Retry and Tick from Link.xml. Absent elements leave the current values alone, but
        /// an element lacking its Value attribute throws.
        /// </summary>
        private void GlobalVarible()
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(ConfigFilePath + "Link.xml");
            XmlNode root = null;
            XmlNodeList root_childs = null;
            XmlNode node = null;
            root = xml.SelectSingleNode("Link");
            if (root == null || root.ChildNodes.Count <= 0) throw new Exception("");
            root_childs = root.ChildNodes;
            bool isFind = false;
            string Value = "";


            node = root.SelectSingleNode("Retry");
            if (node != null)
            {
                Value = node.Attributes["Value"].Value;
                RetryTimes = Convert.ToInt32(Value);
            }


            node = root.SelectSingleNode("Tick");
            if (node != null)
            {
                Value = node.Attributes["Value"].Value;
                sleepReceiveTime = Convert.ToInt32(Value);
                // The send interval is always twice the receive tick; a Tick of 50 gives 50 for
                // receive and 100 for send.
                sleepSendTime = sleepReceiveTime * 2;
            }

        }
        /// <summary>
        /// Flags the command as device-addressed when its hex code is one of six values, which
        /// include the 42, 44, 59 and 5B requests built in this class.
        /// </summary>
        private void IsDeviceCMD(string cmd)
        {
            int t = HexToNum("0x" + cmd);
            if (t == 0x42 || t == 0x44 || t == 0x59 || t == 0x5A || t == 0x5B || t == 0x5C)
                isOperateDevice = true;
            else
                isOperateDevice = false;
        }
        /// <summary>
        /// Only Mode is stored; flag is not read, and SuccessSign is always returned.
        /// </summary>
        public int SetWorkMode(int Mode, int flag)
        {
            WorkMode = Mode;
            return SuccessSign;
        }
        /// <summary>
        /// Accepts types 0 to 31. Any other value sets DeviceType to -1 and returns ParameterSign.
        /// Type 0 makes the reset and flash calls return NoDeviceTypeSign, while type 1 lets them
        /// run without a DID.
        /// </summary>
        public int SetDeviceType(int Dtype)
        {
            if (Dtype >= 0 && Dtype <= 31)
            {
                DeviceType = Dtype;
                return SuccessSign;
            }
            else
            {
                DeviceType = -1;
                return ParameterSign;
            }
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException for a MID above int.MaxValue.
        /// </summary>
        public int GetMasterID() 
        {
            return System.Convert.ToInt32(MID);
        }
        /// <summary>
        /// Sends request 02 with the given master ID and stores the ID returned in the reply as
        /// MID. Unlike the other senders, it does not set key.
        /// </summary>
        public int SyncMaster(uint masterID)       //Build Master connection 
        {
            // MID is cleared first, so after any failure no master is held and every MID-dependent
            // call returns NoMasterID.
            MID = 0; int answer = 0;
            if (LockStatus.ToString() != "0") return LockSign;
            InitData();
            // FCS is a rolling frame counter from 0 to 255; after 255 it wraps to 0, and its hex
            // form must be echoed in the reply.
            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper();
            string MIDHex = "00000000";
            try
            {
                // If the ID cannot be formatted, -1 is returned, a value outside the named result
                // codes.
                MIDHex = FillZero(NumberToHex(masterID).ToUpper(), 8);
            }
            catch
            {
                return - 1;
            }
            data = MIDHex + FCSHex + "02";               // if FCS = "A5" and did = 12345678, data should be MIDHex+"A5"+"42"+"78563412"
            if (isCancelVoid) return CancelSign;
            string packge = SendData();
            if (isCancelVoid) return CancelSign;
            // An empty reply means nothing came back and maps to MasterLinkSign; a reply too short
            // for Substring is caught and passed to ErrorPackage.
            if (packge.Length > 0)
            {
                try
                {
                    string FCS_Answer = packge.Substring(8, 2).ToUpper();
                    // The reply must echo this FCS at chars 8-9 and carry code 82, the request
                    // code plus 0x80, as with 42/C2 and 43/C3 below.
                    if (FCS_Answer == FCSHex && packge.Substring(10, 2).ToUpper() == "82")
                    {
                        // A zero ID is accepted here, unlike StartSync. A value that does not fit
                        // the conversions throws into the catch and goes to ErrorPackage.
                        answer = HexToNum(LeftToRight(packge.Substring(0, 8)));
                        MID = Convert.ToUInt32(answer);
                    }
                    else return ErrorPackage(packge);
                }
                catch { return ErrorPackage(packge); }
            }
            else { return MasterLinkSign; }
            return SuccessSign;
        }
        /// <summary>
        /// Sets MID directly without any exchange, so later calls trust this value as given.
        /// </summary>
        public int SetMasterId(uint Mid)
        {
            MID = Mid;
            return SuccessSign;
        }
        public int GetDeviceId()
        {
            return Convert.ToInt32(DID);
        }
        /// <summary>
        /// Sends request 42 carrying the requested device ID under the current MID and stores the
        /// DID returned in the reply.
        /// </summary>
        public int SyncDevice(uint deviceID)       //build device connection
        {

            // DID is cleared first, so a failed sync leaves no device selected.
            DID = 0; int answer = 0;
            if (LockStatus.ToString() != "0") return LockSign;

            if (MID == 0) return NoMasterID;
            InitData();
            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper();
            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);
            string DIDHex = "00000000";
            try
            {
                DIDHex = FillZero(NumberToHex(deviceID), 8);
                // The device ID goes out byte-swapped, e.g. 12345678 becomes "78563412", as the
                // comment at the SyncMaster request shows.
                DIDHex = LeftToRight(DIDHex);
            }
            catch
            {
                return - 1;
            }
            data = MIDHex + FCSHex + "42" + DIDHex;               
            // key pairs MID and FCS in decimal; MID 305 with FCS 7 gives "305_7".
            key = MID.ToString() + "_" + FCS.ToString();
            if (isCancelVoid) return CancelSign;
            string packge = SendData();
            if (isCancelVoid) return CancelSign;
            if (packge.Length > 0)
            {
                try
                {
                    // CheckMID must accept the reply for this MID, FCS and code C2 before chars
                    // 12-19 are read back as the DID.
                    if (CheckMID(MIDHex, FCSHex, "C2", packge))
                    {
                        answer = HexToNum(LeftToRight(packge.Substring(12, 8)));
                        DID = Convert.ToUInt32(answer);
                    }
                    else return ErrorPackage(packge);
                }
                catch { return ErrorPackage(packge); }
            }
            else { return MasterLinkSign; }
            return SuccessSign;
        }
        public int SetDeviceId(uint Did)
        {
            DID = Did;
            return SuccessSign;
        }
        #region Reset Function (Reset smart card SC200 master and device ,input the masterID and deviceID before method ) 
        /// <summary>
        /// Sends request 43 under the current MID and succeeds only on a matching C3 reply.
        /// </summary>
        public int ResetMaster()                   //done
        {
            if (LockStatus.ToString() != "0") return LockSign;
            if (MID == 0) return NoMasterID;
            InitData();

            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper();
            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);
            data = MIDHex + FCSHex + "43";                                        // Reset mst data = Masterid + FCS+ 43AA
            key = MID.ToString() + "_" + FCS.ToString();
            if (isCancelVoid) return CancelSign;
            string packge = SendData();

            if (isCancelVoid) return CancelSign;

            if (packge.Length > 0)
            {
                try
                {
                    // Parse errors and any other reply code both go through ErrorPackage, so an
                    // "81" reply yields its specific error code.
                    if (CheckMID(MIDHex, FCSHex, "C3", packge)) return SuccessSign;
                    else return ErrorPackage(packge);
                }
                catch { return ErrorPackage(packge); }
            }
            else { return MasterLinkSign; }
        }
        /// <summary>
        /// Resets one device: type 1 sends the master reset 43 without a DID, and other types send
        /// 44 with the byte-swapped DID.
        /// </summary>
        public int ResetDevice()                   //done
        {
            if (LockStatus.ToString() != "0") return LockSign;
            if (MID == 0) return NoMasterID;
            // The checks run in this order, so a missing MID is reported before a missing type,
            // and a missing DID is reported only for types other than 1.
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (!(DeviceType == 1 || DID != 0)) return DidNotFoundSign;
            InitData();
            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper();
            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);

            string DIDHex = FillZero(NumberToHex(DID).ToUpper(), 8);
            DIDHex = LeftToRight(DIDHex);
            if (DeviceType == 1)
                data = MIDHex + FCSHex + "43";
            else
                data = MIDHex + FCSHex + "44" + DIDHex;
            key = MID.ToString() + "_" + FCS.ToString();
            if (isCancelVoid) return CancelSign;
            string packge = SendData();

            if (isCancelVoid) return CancelSign;

            if (packge.Length > 0)
            {
                try
                {
                    if (CheckMID(MIDHex, FCSHex, "C4", packge))
                    {
                        // A C4 reply must echo the DID at chars 12-19. DIDHex is upper-cased so it
                        // compares equal to the upper-cased reply text.
                        if (DIDHex == packge.Substring(12, 8).ToUpper())
                            return SuccessSign;
                        else
                            return ErrorPackage(packge);
                    }
                    else if (CheckMID(MIDHex, FCSHex, "C3", packge))
                    {
                        // C3 is the reply to the 43 request that type 1 sends, so it also counts
                        // as success.
                        return SuccessSign;
                    }
                    else { return ErrorPackage(packge); };
                }
                catch { return ErrorPackage(packge); }
            }
            else { return MasterLinkSign; }
        }
        #endregion
        /// <summary>
        /// Repeats the 02 exchange of SyncMaster using the stored MID, and replaces MID with the ID
        /// in the reply.
        /// </summary>
        public int StartSync()      //Redistrbute The Master ID
        {
            int answer = 0;
            if (LockStatus.ToString() != "0") return LockSign;
            // MID is not cleared here, so on failure the previous master ID stays in use.
            if (MID == 0) return NoMasterID;
            InitData();
            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper();
            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);
            data = MIDHex + FCSHex + "02";               // if FCS = "A5" and did = 12345678, data should be MIDHex+"A5"+"42"+"78563412"
            key = MID.ToString() + "_" + FCS.ToString();
            if (isCancelVoid) return CancelSign;
            string packge = SendData();
            if (isCancelVoid) return CancelSign;
            if (packge.Length > 0)
            {
                try
                {
                    if (packge.Substring(8, 2).ToUpper() == FCSHex && packge.Substring(10, 2).ToUpper() == "82")
                    {
                        // As in SyncMaster, the returned ID is little-endian; zero is treated as an
                        // error.
                        answer = HexToNum(LeftToRight(packge.Substring(0, 8)));
                        if (answer > 0)
                        {
                            MID = Convert.ToUInt32(answer);
                            return SuccessSign;
                        }
                        else { return ErrorPackage(packge); }
                    }
                    else { return ErrorPackage(packge); }
                }
                catch { return ErrorPackage(packge); }
            }
            else
            {
                return MasterLinkSign;
            }
        }
        /// <summary>
        /// Sets the retry count and the receive poll count to the same value, overriding the count
        /// GlobalVarible derived from the Wait element.
        /// </summary>
        public int SetRetryTime(int Retry)
        {
            RetryTimes = Retry;
            receiveTimes = Retry;
            return SuccessSign;
        }
        /// <summary>
        /// Sets both intervals independently; unlike the Tick setting, the send interval is not
        /// derived as twice the receive one.
        /// </summary>
        public int SetDuration(int idleDuration, int busyDuration)
        {
            sleepSendTime = idleDuration;
            sleepReceiveTime = busyDuration;
            return SuccessSign;
        }
        /// <summary>
        /// Fills the seven flash and EEPROM layout values from the first child of the DeviceType
        /// root whose Number equals DeviceType. Callers map every exception to XmlConfigSign.
        /// </summary>
        private void XMLSetting(string XMLPATH, ref int FalshSize, ref int FalshAddr, ref int FalshPage, ref int EepSize, ref int EepAddr, ref int EepPage, ref int EepReserve)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(XMLPATH);
            }
            catch
            {
                // A load failure is rethrown as a plain Exception.
                throw new Exception("");
            }

            XmlNode root = null;
            XmlNodeList root_childs = null;
            root = xml.SelectSingleNode("DeviceType");
            if (root == null || root.ChildNodes.Count <= 0) throw new Exception("");
            root_childs = root.ChildNodes;
            string Value = "";
            bool isFind = false;
            for (int i = 0; i < root_childs.Count; i++)
            {
                XmlNode n0b;
                n0b = root_childs[i];
                // Every child node is read for a Number attribute, so a child without one, or with
                // a non-numeric value, raises an exception before a match is found.
                Value = n0b.Attributes["Number"].Value;
                if (Convert.ToInt32(Value) == DeviceType)
                {
                    isFind = true;
                    Value = n0b.Attributes["FalshSize"].Value;
                    FalshSize = Convert.ToInt32(Value);
                    Value = n0b.Attributes["FalshAddr"].Value;
                    FalshAddr = Convert.ToInt32(Value);
                    Value = n0b.Attributes["FalshPage"].Value;
                    FalshPage = Convert.ToInt32(Value);
                    Value = n0b.Attributes["EepSize"].Value;
                    EepSize = Convert.ToInt32(Value);
                    Value = n0b.Attributes["EepAddr"].Value;
                    EepAddr = Convert.ToInt32(Value);
                    Value = n0b.Attributes["EepPage"].Value;
                    EepPage = Convert.ToInt32(Value);
                    Value = n0b.Attributes["EepReserve"].Value;
                    EepReserve = Convert.ToInt32(Value);
                    break;
                }
            }
            // No matching Number means the current type has no layout, which is also reported as
            // an exception.
            if (!isFind)
                throw new Exception("");
        }

        /// <summary>
        /// Writes a file to flash one page per request. Each page is sent to the page's address and
        /// must be acknowledged before the next is sent.
        /// </summary>
        public int FlashWrite(string FileP)
        {
            if (LockStatus.ToString() != "0") return LockSign;
            // The file check comes before the ID checks, so a missing file is reported even when
            // no master is set.
            if (!File.Exists(FileP)) return FileExistSign;
            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (!(DeviceType == 1 || DID != 0)) return DidNotFoundSign;
            InitData();
            int FalshSize = 0, FalshAddr = 0, FalshPage = 0, EepSize = 0, EepAddr = 0, EepPage = 0, EepReserve = 0;

            try
            {
                XMLSetting(ConfigFilePath + "DeviceInfoAll.xml", ref FalshSize, ref FalshAddr, ref FalshPage, ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);
            string LenHex = "0000";
            string DataHex = "";
            string DIDHex = "00000000";
            string Address = "00000000";
            // The buffer holds FalshSize bytes, so a .hex image is laid into a fixed-size array.
            // Other files are taken byte for byte at their own length.
            byte[] loadData = new byte[FalshSize];
            HexToBin hex2Bin = new HexToBin();
            string fileData = "";
            string unPacked = "";
            string ext = FileP.LastIndexOf(".") >= 0 ? FileP.Substring(FileP.LastIndexOf(".")) : "";
            if (ext.ToLower() == ".hex")
            {
                hex2Bin.ConvertHexToBin(FileP, ref loadData);
                fileData = ByteArrayToHexString(loadData);
            }
            else
                fileData = ByteArrayToHexString(System.IO.File.ReadAllBytes(FileP));
            // Data beyond the flash size is dropped; each byte is two hex chars, so 1024 bytes
            // allow 2048 chars.
            if (fileData.Length > FalshSize * 2) fileData = fileData.Substring(0, FalshSize * 2);
            if (fileData.Length == 0)
                return FileExistSign;
            int index = 0;
            int length = FalshPage * 2;
            // The packet count is the byte count divided by the page size, rounded up. For
            // example, 1000 bytes with a 256-byte page give 4 packets, the last holding 232 bytes.
            int PackageSize = Convert.ToInt32(fileData.Length / 2);
            if (PackageSize % FalshPage == 0)
                MaxPackageNum = Convert.ToInt32(PackageSize / FalshPage);
            else
                MaxPackageNum = Convert.ToInt32(PackageSize / FalshPage) + 1;
            while (true)
            {
                // FCS advances before the exit checks, so the iteration that ends the loop also
                // consumes one counter value.
                FCS++;
                if (FCS > 255) FCS = 0;
                string FCSHex = NumberToHex(FCS).ToUpper(); ;
                if (fileData.Length <= 0) break;
                // length starts at two pages so the first pass never stops here. Later it holds
                // the length from the last reply, and a reply length smaller than the last
                // packet's length stops the loop with SuccessSign.
                if (length < HexToNum(LeftToRight(LenHex))) break;
                if (fileData.Length <= FalshPage * 2)
                {
                    LenHex = FillZero(NumberToHex(fileData.Length / 2), 4);
                    // The target address is the page index times the page size plus the base. With
                    // base 4096, page 256 and index 2 it is 4608, which is "00001200" before the
                    // byte swap below.
                    Address = FillZero(NumberToHex(index * FalshPage + FalshAddr), 8);
                    DataHex = fileData;
                    fileData = "";
                }
                else
                {
                    if (index == 0)
                    {
                        LenHex = FillZero(NumberToHex(FalshPage), 4);
                        Address = FillZero(NumberToHex(index * FalshPage + FalshAddr), 8);
                        DataHex = fileData.Substring(0, FalshPage * 2);
                        fileData = fileData.Substring(FalshPage * 2);
                    }
                    else
                    {
                        LenHex = FillZero(NumberToHex(FalshPage), 4);
                        Address = FillZero(NumberToHex(index * FalshPage + FalshAddr), 8);
                        DataHex = fileData.Substring(0, FalshPage * 2);
                        fileData = fileData.Substring(FalshPage * 2);
                    }
                }
                index++;
                CurrentPackageNum = index;
                // Length and address are byte-swapped after they are computed, so the length test
                // at the loop top swaps LenHex back before comparing.
                LenHex = LeftToRight(LenHex);
                Address = LeftToRight(Address);
                // Type 1 sends 53 without a DID; other types send 5B with the byte-swapped DID
                // before length, address and data.
                if (DeviceType == 1)
                    data = MIDHex + FCSHex + "53" + LenHex + Address + DataHex;
                else
                {
                    DIDHex = FillZero(NumberToHex(DID), 8);
                    DIDHex = LeftToRight(DIDHex);
                    data = MIDHex + FCSHex + "5B" + DIDHex + LenHex + Address + DataHex;
                }
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string packge = SendData();
                if (isCancelVoid) return CancelSign;
                if (packge.Length > 0)
                {
                    try
                    {
                        // A D3 reply holds the acknowledged length at chars 12-15; a zero length
                        // is passed to ErrorPackage.
                        if (CheckMID(MIDHex, FCSHex, "D3", packge))
                        {
                            int checkLen = 0;
                            length = HexToNum(LeftToRight(packge.Substring(12, 4)));
                            if (length > 0)
                            {
                                checkLen = HexToNum(LeftToRight(packge.Substring(16)));
                                unPacked += DataHex;
                            }
                            else { return ErrorPackage(packge); }
                        }
                        else if (CheckMID(MIDHex, FCSHex, "DB", packge))
                        {
                            int checkLen = 0; int tmpDid = 0;
                            // A DB reply must also echo the DID at chars 12-19, and the length
                            // then sits at chars 20-23.
                            tmpDid = HexToNum(LeftToRight(packge.Substring(12, 8)));
                            length = HexToNum(LeftToRight(packge.Substring(20, 4)));
                            if (length > 0 && tmpDid == DID)
                            {
                                checkLen = HexToNum(LeftToRight(packge.Substring(24)));
                                unPacked += DataHex;
                            }
                            else { return ErrorPackage(packge); }
                        }
                        else { return ErrorPackage(packge); };
                    }
                    catch { return ErrorPackage(packge); }
                }
                else { return MasterLinkSign; }
            }
            return SuccessSign;
        }

        /// <summary>
        /// Reads flash one page per request and appends each returned payload until the device
        /// sends an empty payload, a shorter length than requested, or the flash size is reached.
        /// The hex is then written to FileP as bytes.
        /// </summary>
        public int FlashRead(string FileP) 
        {
            if (LockStatus.ToString() != "0") return LockSign;
            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (!(DeviceType == 1 || DID != 0)) return DidNotFoundSign;
            InitData();
            int FalshSize = 0, FalshAddr = 0, FalshPage = 0, EepSize = 0, EepAddr = 0, EepPage = 0, EepReserve = 0;
            string fileData = "";
            try
            {
                XMLSetting(ConfigFilePath + "DeviceInfoAll.xml", ref FalshSize, ref FalshAddr, ref FalshPage, ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }
            // A layout with no flash size stops here, since the read loop would otherwise have no
            // end condition on size.
            if (FalshSize <= 0)
                return NoDeviceTypeSign;
            FCS++;
            if (FCS > 255) FCS = 0;
            string FCSHex = NumberToHex(FCS).ToUpper(); ;
            string MIDHex = FillZero(NumberToHex(MID).ToUpper(), 8);
            string LenHex = "0000";
            string Address = "00000000";
            string DIDHex = "00000000";
            // The total is unknown in advance, so progress is shown as "Unknown:n".
            MaxPackageNum = UnknownPackageNum;
            int index = 0; int checkLen = 1;
            // unPacked starts as a single space only so the first loop check passes; afterwards it
            // holds the last reply's payload.
            string unPacked = " ";
            int length = FalshPage * 2;

            while (true)
            {
                // An empty payload in the last reply ends the read.
                if(unPacked == null||unPacked.Length <=0) break;
                if (length < HexToNum(LeftToRight(LenHex))) break;
                // Stops once the collected hex reaches FalshSize bytes, two chars per byte.
                if (fileData.Length >= FalshSize * 2) break;
                
                FCS++;
                if (FCS > 255) FCS = 0;
                FCSHex = NumberToHex(FCS).ToUpper(); ;
                // Every request asks for one full page, at the page index times the page size plus
                // the flash base address.
                LenHex = FillZero(NumberToHex(FalshPage), 4);
                Address = FillZero(NumberToHex(index * FalshPage + FalshAddr), 8);
                index++;
                CurrentPackageNum = index;
                LenHex = LeftToRight(LenHex);
                Address = LeftToRight(Address);
                // Type 1 sends 51 without a DID; other types send 59 with the byte-swapped DID.
                if (DeviceType == 1)
                    data = MIDHex + FCSHex + "51" + LenHex + Address;
                else
                {
                    DIDHex = FillZero(NumberToHex(DID), 8);
                    DIDHex = LeftToRight(DIDHex);
                    data = MIDHex + FCSHex + "59" + DIDHex + LenHex + Address;
                }
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid) return CancelSign;
                string packge = SendData();
                if (isCancelVoid) return CancelSign;
                if (packge.Length > 0)
                {
                    if (CheckMID(MIDHex, FCSHex, "D1", packge))
                    {
                        // A D1 reply holds the length at chars 12-15, an eight-char field at
                        // 16-23, and the payload from char 24.
                        length = HexToNum(LeftToRight(packge.Substring(12, 4)));
                        if (length > 0)
                        {
                            checkLen = HexToNum(LeftToRight(packge.Substring(16, 8)));
                            unPacked = packge.Substring(24);
                            fileData += unPacked;
                        }
                        else { return ErrorPackage(packge); }
                    }
                    else if (CheckMID(MIDHex, FCSHex, "D9", packge))
                    {
                        int tmpDid = 0;
                        // A D9 reply must echo the DID at chars 12-19; its length field then
                        // starts at char 20 and the payload at char 32.
                        tmpDid = HexToNum(LeftToRight(packge.Substring(12, 8)));
                        length = HexToNum(LeftToRight(packge.Substring(20, 4)));
                        if (length > 0 && tmpDid == DID)
                        {
                            checkLen = HexToNum(LeftToRight(packge.Substring(24, 8)));
                            unPacked = packge.Substring(32);
                            fileData += unPacked;
                        }
                        else { return ErrorPackage(packge); }
                    }
                    else { return ErrorPackage(packge); };
                }
                else
                {
                    // An empty reply goes to ErrorPackage, which returns FailedSign for it rather
                    // than MasterLinkSign as the other senders do.
                    unPacked = "";
                    return ErrorPackage(packge);
                }
            }
            // The last page may overshoot the flash size, so the hex is cut to FalshSize bytes
            // before it is written.
            if (fileData.Length > FalshSize * 2) fileData = fileData.Substring(0, FalshSize * 2);
            // File.WriteAllBytes creates or overwrites FileP, and does so only after every page
            // has been read.
            System.IO.File.WriteAllBytes(FileP, HexStringToByteArray(fileData));
            return SuccessSign;
        }
    }
}

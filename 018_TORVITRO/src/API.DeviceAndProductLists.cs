/*
 * Moves two hash areas, a table and a data block, between a connected device and a database, for
 * two layouts: one described by HashDevice.xml and one by HashProduct.xml. The reads collect both
 * areas from the device and pass them with FilePath to the Hash storage calls. The verifies build
 * the expected hashes from an SQL query and compare them with what the device returns, and the
 * product write sends those hashes to the device. Every public method first needs LockStatus to
 * read "0" and a non-zero MID, then calls InitData, sets isOperateFile and runs
 * GlobalVarible(true). Each area is selected with SetActiveFile and moved by a package loop: it
 * builds a hex request into the class fields data and key, sends it with SendData, checks the
 * reply with CheckMID and parses it at fixed character offsets, while FCS, PackageType,
 * MaxPackageNum, CurrentPackageNum and isCancelVoid are class fields that each call reads or
 * overwrites.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;


namespace TORVITRO
{
    public partial class API : iAPI
    {
        /*******************************MST Device********************/
        //Read device data into database
        public Int32 MSTDeviceRead(String FilePath)
        {
            // Reads the device's table area and then its data area, each up to the byte size
            // HashDeviceMax gives, and passes both to ToDatabase_Device with FilePath. It returns
            // SuccessSign or the status of the first failure met: lock, missing MID,
            // configuration, area selection, rejected reply, lost link, cancel or storage. Storage
            // happens only after both loops finish, so any earlier return stores nothing at all.
            Hash objHash = new Hash();

            // E3 payloads are appended here as hex text, two characters per byte, in the order the
            // requests were sent. Both strings start empty, so a zero maximum from HashDeviceMax
            // ends the matching loop at its length test before the first request goes out.
            string Hashdata = "";
            string Hashtab = "";

            int i;
            int intHashdataLen;
            int intHashtabLen;
            string aData;//数据域
            string dataFCS;
            string dataType;
            string DataAdd;
            string dataLen;

            int value;
            int value1;//ACK中返回地址
            int value2;//ACK中返回字节数（ACK中四字节放在7-0）
            string ACKData;
            
            // LockStatus is compared through its string form, so any value other than "0" refuses
            // the call with LockSign.
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            else
            {
                // A zero MID means no master is known. Every request starts with MID, so nothing
                // can be sent without one.
                if (MID == 0)
                {
                    return NoMasterID;
                }
                else
                {
                    InitData();
                    isOperateFile = true;
                    try
                    {
                        // Any exception while loading the XML-driven globals becomes XmlConfigSign
                        // instead of reaching the caller.
                        GlobalVarible(true);
                    }
                    catch
                    {
                        return XmlConfigSign;
                    }
                    
                    i = 0;
                    intHashdataLen = 0;
                    intHashtabLen = 0;

                    // These are the expected sizes in bytes. The loops compare them against hex
                    // strings, which hold two characters per byte, so they test Length against
                    // size * 2.
                    objHash.HashDeviceMax(out intHashtabLen, out intHashdataLen, ConfigFilePath + "HashDevice.xml");
                    
                    //Data field
                    aData = FillZero(NumberToHex(MID).ToUpper(), 8);
                    dataFCS = "";
                    dataType = "00000000";
                    DataAdd = "00000000";
                    dataLen = "0000";
                    //打开文件
                    if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Table")) != 0)
                    {
                        // Reached when SetActiveFile rejects the table path taken from the layout
                        // file. No request has been sent yet, so the device has not been touched.
                        return AccessTableSign;
                    }

                    i = 0;
                    // PackageType, MaxPackageNum and CurrentPackageNum are class fields. They are
                    // set here for the table area and set again before the data loop, so anything
                    // reading them sees the area currently being moved.
                    PackageType = "HashTab";
                    // The package count is not known ahead of time on a read, so the progress
                    // total is set to UnknownPackageNum.
                    MaxPackageNum = UnknownPackageNum;
                    value2 = 1;
                    // ACKData starts as " " and value starts as MaxPackageLength so that none of
                    // the exit tests at the top of the loop stops the first pass.
                    ACKData = " ";
                    value = MaxPackageLength;
                    // Each pass sends one read request at the next address. For example, take a
                    // 600-byte maximum and 256-byte packages, with every reply full. Requests go
                    // to addresses 0, 256 and 512. After the third reply 1536 characters are held,
                    // which reaches the 1200 needed, and the length test ends the loop.
                    while (true)
                    {
                        //data length of ack package is less than max value
                        //ack包数据长度小于最大值
                        if (value < MaxPackageLength)
                        {
                            // A reply whose length field is below MaxPackageLength is taken as the
                            // last package of the area. A zero-length E3 reply also ends the loop
                            // here, since it sets value to 0 and appends nothing.
                            break;
                        }
                        //RECEIVE ALL DATA     
                        if (Hashtab.Length >= (intHashtabLen * 2))
                        {
                            break;
                        }
                        //data of ack package is empty
                        //接收的ack无数据
                        if ((ACKData == null) || (ACKData.Length <= 0))
                        {
                            // After an E3 parse ACKData holds only the payload, so a reply with
                            // nothing after character 24 ends the loop at this test. An empty
                            // string straight from SendData never gets this far, because it
                            // returns MasterLinkSign first.
                            break;
                        }
                        // FCS is a frame counter shared by all transfers. It wraps from 255 back
                        // to 0, so it always fits in one byte.
                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }
                        dataFCS = NumberToHex(FCS).ToUpper();
                        // Every read request asks for a full MaxPackageLength, whatever is still
                        // missing. The loop then acts on the length field in the reply, not on the
                        // amount it requested.
                        dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                        // The requested address is the package index times the package size. For
                        // example, if MaxPackageLength were 256, the third request (i = 2) would
                        // ask for address 512, which is "00000200" before LeftToRight.
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        //读下一个数据
                        i = i + 1;
                        // Set after the increment, so the first request reports package 1 and the
                        // count matches the number of requests sent so far.
                        CurrentPackageNum = i;
                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        // Request frame layout: MID, FCS, command "63", then the length and the
                        // address. The reply is accepted only as "E3" or "D9".
                        data = aData + dataFCS + "63" + dataLen + DataAdd;
                        // SendData uses this key together with data. It changes with FCS, so every
                        // request gets its own key.
                        key = MID.ToString() + "_" + FCS.ToString();
                        //user cancel
                        if (isCancelVoid == true)
                        {
                            // Checking before the send keeps a cancel raised between packages from
                            // sending one more request. The data collected so far is dropped and
                            // nothing is stored.
                            return CancelSign;
                        }

                        ACKData = SendData();
                        //cancel
                        if (isCancelVoid == true)
                        {
                            // Checking again once SendData returns means a reply that arrives
                            // after a cancel is not parsed or appended.
                            return CancelSign;
                        }

                        // An empty reply is reported as a lost link (MasterLinkSign). It is not
                        // taken as the end of the data.
                        if (ACKData.Length > 0)//并且有返回值
                        {
                            // CheckMID gets the MID field, this request's FCS and the expected
                            // command, which ties the reply to the request just sent. The first
                            // twelve characters of the reply are left to that check. In an E3
                            // reply, characters 12 to 15 hold the payload length, 16 to 23 the
                            // address, and the payload starts at 24.
                            if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                            {
                                //Read successfully
                                value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));//有效数据长度为0，读取失败               
                                if (value > 0)
                                {                                    
                                    value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));//返回的地址,与请求的地址相同                    
                                    ACKData = ACKData.Substring(24);//截取的数据,截取hashdata返回的data（去掉包类型，address，类型）
                                    Hashtab += ACKData;//包中的数据合并
                                }
                            }
                            else//非正常ACK响应，则返回失败
                            {
                                // A "D9" reply has a different layout. It carries the DID at 12 to
                                // 19, the length at 20 to 23 and the address at 24 to 31. Its
                                // payload is passed through HexStringToByteArray and ByteToString
                                // before it is appended. The payload is kept only when the DID
                                // matches this session.
                                if (CheckMID(aData, dataFCS, "D9", ACKData) == true)
                                {
                                    int num1;
                                    num1 = HexToNum(LeftToRight(ACKData.Substring(12, 8)));//DID
                                    value = HexToNum(LeftToRight(ACKData.Substring(20, 4)));//data长度
                                    if ((value > 0) && (num1 == DID))
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(24, 8)));//Returned address
                                        ACKData = ByteToString(HexStringToByteArray(ACKData.Substring(32)));//去掉类型，地址，长度后的数据
                                        Hashtab += ACKData;//包中的数据合并
                                    }
                                }
                                else return ErrorPackage(ACKData);
                            }
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }

                    //打开文件
                    if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Data")) != 0)
                    {
                        // Reached when the data area cannot be selected. The table hex already
                        // read is dropped, because storage happens only after both loops.
                        return AccessDataSign;
                    }

                    // Addresses restart at 0 for the data area. FCS is not reset and keeps
                    // counting on from the table loop.
                    i = 0;
                    PackageType = "HashData";
                    MaxPackageNum = UnknownPackageNum;
                    value2 = 1;
                    // The sentinels are reset as for the table, so the data loop sends its first
                    // request even when the table loop ended on a short or empty reply.
                    ACKData = " ";
                    value = MaxPackageLength;
                    while (true)
                    {
                        // In this loop, the E3 path stores its length in value, which this test
                        // reads; the D9 path keeps the value set at the start of the loop.
                        if (value < MaxPackageLength)
                        {
                            break;
                        }
                        // The target here is the data maximum from HashDeviceMax, so the data area
                        // can take a different number of packages than the table.
                        if (Hashdata.Length >= (intHashdataLen * 2))
                        {
                            break;
                        }
                        if ((ACKData == null) || (ACKData.Length <= 0))
                        {
                            break;
                        }

                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }
                        dataFCS = NumberToHex(FCS).ToUpper();
                        dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        //读下一个数据
                        i = i + 1;
                        CurrentPackageNum = i;

                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        data = aData + dataFCS + "63" + dataLen + DataAdd;
                        key = MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        ACKData = SendData();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        if (ACKData.Length > 0)//并且有返回值
                        {
                            if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                            {
                                value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));
                                if (value > 0)
                                {
                                    value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));
                                    ACKData = ACKData.Substring(24);
                                    Hashdata += ACKData;
                                }
                            }
                            else//非正常ACK响应，则返回失败
                            {
                                if (CheckMID(aData, dataFCS, "D9", ACKData) == true)
                                {
                                    int num1, num2;
                                    num1 = HexToNum(LeftToRight(ACKData.Substring(12, 8)));//DID
                                    num2 = HexToNum(LeftToRight(ACKData.Substring(20, 4)));//data长度
                                    if ((num2 > 0) && (num1 == DID))
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(24, 8)));//Returned address
                                        ACKData = ByteToString(HexStringToByteArray(ACKData.Substring(32)));//去掉类型，地址，长度后的数据
                                        Hashdata += ACKData;//包中的数据合并
                                    }
                                }
                                else return ErrorPackage(ACKData);
                            }
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }

                    // The accumulated hex is turned back into bytes for storage. Any exception
                    // raised there is reported as ToDataBaseFailedSign.
                    try
                    {
                        // Both hex strings are decoded to bytes and passed with the layout file
                        // and the caller's FilePath. They hold everything collected, which can go
                        // beyond the maximum when the last reply was a full package.
                        value = objHash.ToDatabase_Device(HexStringToByteArray(Hashtab), HexStringToByteArray(Hashdata), ConfigFilePath + "HashDevice.xml", FilePath);
                    }
                    catch
                    {
                        return ToDataBaseFailedSign;
                    }
                    return SuccessSign;
                }
            }
        }

        //Verify device
        public int MSTDeviceVerify(string SQL, bool CUT)
        {
            // Builds the expected device hashes from the SQL query with ToHashDevice and reads as
            // many bytes back from the device's table and data areas. It returns SuccessSign when
            // both match and VerifySign when either differs. CUT decides what a MoreHashSign
            // result from hashing does, and any other hashing failure is returned without
            // contacting the device.
            Hash objHash = new Hash();

            string Hashdata = "";
            string Hashtab = "";

            int i;
            int intHashdataLen;
            int intHashtabLen;
            string aData;
            string dataFCS;
            string dataType;
            string DataAdd;
            string dataLen;

            // These receive the hashes computed from the query. Their lengths, not the layout
            // maximums the read uses, decide how many bytes are requested from the device.
            byte[] DeviceHashTab = null;
            byte[] DeviceHash = null;

            uint DeviceTime;

            int value;
            int value1;//ACK返回的地址
            int value2;//ACK中返回字节数（ACK中四字节放在7-0）
            string ACKData;
                       
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            else
            {
                if (MID == 0)
                {
                    return NoMasterID;
                }
                else
                {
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
                    
                    i = 0;
                    intHashdataLen = 0;
                    intHashtabLen = 0;

                    aData = FillZero(NumberToHex(MID).ToUpper(), 8);
                    dataFCS = "";
                    dataType = "00000000";
                    DataAdd = "00000000";
                    dataLen = "0000";

                    DeviceHashTab = null;
                    DeviceHash = null;
                    DeviceTime = 0;
                    // The expected hashes come from the database first. Their lengths decide how
                    // many packages to request from the device.
                    value = objHash.ToHashDevice(out DeviceHashTab, out DeviceHash, SQL, ConfigFilePath + "HashDevice.xml", out DeviceTime);
                    // MoreHashSign stops the call only when CUT is false. When CUT is true, the
                    // device is compared with the records that fitted.
                    if (value == MoreHashSign && CUT == false)
                    {
                        return MoreHashSign;
                    }
                    
                    // Only these two results go on to the device. Any other value from
                    // ToHashDevice falls through to the final else and is returned unchanged.
                    if (value == SuccessSign || value == MoreHashSign)
                    {
                        // An empty hash makes its loop end at the length test before any request
                        // goes out, and its package count comes out as 0.
                        intHashtabLen = DeviceHashTab.Length;
                        intHashdataLen = DeviceHash.Length;
                            
                        //打开文件
                        if(SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Table"))!=0)
                        {
                            return AccessTableSign;
                        }

                        i = 0;
                        PackageType = "HashTab";
                        // The package count is the ceiling of bytes / MaxPackageLength. For
                        // example, 1000 bytes with 256 per package gives 3 remainder 232, so 4
                        // packages.
                        if ((intHashtabLen % MaxPackageLength) == 0)
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashtabLen / MaxPackageLength);
                        }
                        else
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashtabLen / MaxPackageLength) + 1;
                        }

                        value2 = 1;
                        ACKData = " ";
                        value = MaxPackageLength;
                        // Each pass requests a full package at the next address until the
                        // collected hex reaches twice the expected byte count. The last request
                        // can therefore bring back more than is needed, and the excess is trimmed
                        // after both loops.
                        while (true)
                        {
                            if (value < MaxPackageLength)
                            {
                                break;
                            }
                            if ((ACKData == null) || (ACKData.Length <= 0))
                            {
                                break;
                            }
                            if (Hashtab.Length >= (intHashtabLen * 2))
                            {
                                break;
                            }

                            FCS++;
                            if (FCS > 255)
                            {
                                FCS = 0;
                            }
                            dataFCS = NumberToHex(FCS).ToUpper();
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                            i = i + 1;
                            CurrentPackageNum = i;
                            dataLen = LeftToRight(dataLen);
                            DataAdd = LeftToRight(DataAdd);
                            data = aData + dataFCS + "63" + dataLen + DataAdd;
                            key = MID.ToString() + "_" + FCS.ToString();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            ACKData = SendData();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            if (ACKData.Length > 0)
                            {
                                if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                                {
                                    value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));
                                    // Unlike MSTDeviceRead, a zero-length E3 reply here is handed
                                    // to ErrorPackage and ends the call, instead of marking the
                                    // end of the area.
                                    if (value > 0)
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));
                                        ACKData = ACKData.Substring(24);
                                        Hashtab += ACKData;
                                    }
                                    else return ErrorPackage(ACKData);
                                }
                                else
                                {
                                    // D9 replies are parsed at the same offsets as in
                                    // MSTDeviceRead. In this table loop, one with a zero length or
                                    // another DID is skipped without error, and the next address
                                    // is requested.
                                    if (CheckMID(aData, dataFCS, "D9", ACKData) == true)
                                    {
                                        int num1, num2;
                                        num1 = HexToNum(LeftToRight(ACKData.Substring(12, 8)));//DID
                                        num2 = HexToNum(LeftToRight(ACKData.Substring(20, 4)));//data长度
                                        if ((num2 > 0) && (num1 == DID))
                                        {
                                            value1 = HexToNum(LeftToRight(ACKData.Substring(24, 8)));//Returned address
                                            ACKData = ByteToString(HexStringToByteArray(ACKData.Substring(32)));//去掉类型，地址，长度后的数据
                                            Hashtab += ACKData;//包中的数据合并
                                        }
                                    }
                                    else return ErrorPackage(ACKData);
                                }

                            }
                            else
                            {
                                return MasterLinkSign;
                            }
                        }

                        if(SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Data"))!=0)
                        {
                            // Reached when the data area cannot be selected. The table hex already
                            // read is never compared.
                            return AccessDataSign;
                        }

                        // The data area is requested from address 0 again, while FCS carries on
                        // from the table loop.
                        i = 0;
                        PackageType = "HashData";
                        if ((intHashdataLen % MaxPackageLength) == 0)
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashdataLen / MaxPackageLength);
                        }
                        else
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashdataLen / MaxPackageLength) + 1;
                        }

                        value2 = 1;
                        ACKData = " ";
                        value = MaxPackageLength;
                        while (true)
                        {
                            if (value < MaxPackageLength)
                            {
                                break;
                            }
                            if ((ACKData == null) || (ACKData.Length <= 0))
                            {
                                break;
                            }
                            //RECEIVE ALL DATA     
                            if (Hashdata.Length >= (intHashdataLen * 2))
                            {
                                break;
                            }

                            FCS++;
                            if (FCS > 255)
                            {
                                FCS = 0;
                            }
                            dataFCS = NumberToHex(FCS).ToUpper();
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                            i = i + 1;
                            CurrentPackageNum = i;
                            dataLen = LeftToRight(dataLen);
                            DataAdd = LeftToRight(DataAdd);
                            data = aData + dataFCS + "63" + dataLen + DataAdd;
                            key = MID.ToString() + "_" + FCS.ToString();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            ACKData = SendData();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            if (ACKData.Length > 0)
                            {
                                if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                                {
                                    value2 = HexToNum(LeftToRight(ACKData.Substring(12, 4)));
                                    // A zero-length E3 reply in the data loop is handed to
                                    // ErrorPackage, as in the table loop.
                                    if (value2 > 0)
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));
                                        ACKData = ACKData.Substring(24);
                                        Hashdata += ACKData;
                                    }
                                    else return ErrorPackage(ACKData);
                                }
                                else
                                {
                                    if (CheckMID(aData, dataFCS, "D9", ACKData) == true)
                                    {
                                        int num1;
                                        num1 = HexToNum(LeftToRight(ACKData.Substring(12, 8)));//DID
                                        value = HexToNum(LeftToRight(ACKData.Substring(20, 4)));//data长度
                                        // In this data loop, a D9 reply with a zero length or
                                        // another DID ends the call through ErrorPackage, whereas
                                        // the table loop skips such a reply.
                                        if ((value > 0) && (num1 == DID))
                                        {
                                            value1 = HexToNum(LeftToRight(ACKData.Substring(24, 8)));//Returned address
                                            ACKData = ByteToString(HexStringToByteArray(ACKData.Substring(32)));//去掉类型，地址，长度后的数据
                                            Hashdata += ACKData;//包中的数据合并
                                        }
                                        else return ErrorPackage(ACKData);
                                    }
                                    else return ErrorPackage(ACKData);
                                }
                               
                            }
                            else
                            {
                                return MasterLinkSign;
                            }
                        }

                        // Whole-package replies can overshoot, so each hex string is cut to twice
                        // its expected byte count. For example, 600 expected bytes with 256-byte
                        // packages take three full replies, giving 1536 characters, which are
                        // trimmed to 1200. A device that sent less is not padded, and the shorter
                        // string fails the comparison.
                        if (Hashtab.Length > intHashtabLen * 2) Hashtab = Hashtab.Substring(0, intHashtabLen * 2);
                        if (Hashdata.Length > intHashdataLen * 2) Hashdata = Hashdata.Substring(0, intHashdataLen * 2);
                        // The device bytes arrive as upper-case hex, so the database bytes are
                        // upper-cased before the comparison. Both areas must match for
                        // SuccessSign.
                        if (ByteArrayToHexString(DeviceHashTab).ToUpper() == Hashtab && ByteArrayToHexString(DeviceHash).ToUpper() == Hashdata)
                        {
                            return SuccessSign;
                        }
                        else
                        {
                            return VerifySign;
                        }

                    }
                    else
                    {
                        return value;
                    }
                }
            }
        }

        /*******************************MST Product********************/
        //Write product data
        public int MSTProductWrite(string SQL, bool CUT)
        {
            // Computes the product hashes from the SQL query with ToHashProduct, then writes the
            // table area and after it the data area, in packages of at most MaxPackageLength
            // bytes. Each package needs an E4 reply before the next is sent. A failure or cancel
            // partway leaves the packages already acknowledged on the device, since nothing here
            // undoes them.
            Hash objHash = new Hash();

            Byte[] SQLHashTab;
            Byte[] SQLHashdata;
            uint tick;
            int value;
            string aData;
            string dataFCS;
            string DataAdd;
            string dataLen;

            string SendHashtab;
            string Hashtab;
            string Hashdata;
            
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            else
            {
                if (MID == 0)
                {
                    return NoMasterID;
                }
                else
                {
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

                    SQLHashTab = null;
                    SQLHashdata = null;
                    tick = 0;
                    //对服务器端数据计算HASH
                    value = objHash.ToHashProduct(out SQLHashTab, out SQLHashdata, SQL, ConfigFilePath + "HashProduct.xml", out tick);
                    //Get data from database failed,return
                    if (value == MoreHashSign && CUT == false)
                    {
                        return MoreHashSign;
                    }
                    // Any result other than SuccessSign ends the write before anything is sent,
                    // except MoreHashSign with CUT set: then the records that fitted are written.
                    if (value != SuccessSign && value != MoreHashSign)
                    {
                        return value;
                    }
                    // The hashes become hex text so the loops can slice packages by character
                    // count, two characters per byte.
                    Hashtab = ByteArrayToHexString(SQLHashTab);
                    Hashdata = ByteArrayToHexString(SQLHashdata);
                    //Get data from database successfully, write data to device
                    
                    //Data field
                    aData = FillZero(NumberToHex(MID).ToUpper(), 8);
                    dataFCS = "";
                    SendHashtab = "";
                    DataAdd = "00000000";
                    dataLen = "0000";
        

                    // The table area is selected before any package is written. A failure here
                    // returns before anything is sent.
                    if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Table")) != 0)
                    {
                        return AccessTableSign;
                    }
                    //Hashtab   
                    int i = 0;
                    PackageType = "HashTab";

                    // Hashtab is hex, so Length / 2 is its byte count. The package count is the
                    // ceiling of that divided by MaxPackageLength.
                    if ((Hashtab.Length / 2 % MaxPackageLength) == 0)
                    {
                        MaxPackageNum = System.Convert.ToInt32(Hashtab.Length / 2 / MaxPackageLength);
                    }
                    else
                    {
                        MaxPackageNum = System.Convert.ToInt32(Hashtab.Length / 2 / MaxPackageLength) + 1;
                    }
                    
                    // Unlike the read loops, this loop is driven by the hex still to send, not by
                    // replies. Each pass cuts the front off Hashtab and sends it, so the loop ends
                    // after the package that empties the string.
                    while (true)
                    {                        
                        // The string is consumed as packages are sent, so an empty string means
                        // everything has gone out. An empty table sends no package at all.
                        if (Hashtab.Length == 0)
                        {
                            break;
                        }

                        // FCS advances once per package for writes as well. The value carried into
                        // the data loop therefore depends on how many table packages were sent.
                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }
                        dataFCS = NumberToHex(FCS).ToUpper();
                        // Full packages carry exactly MaxPackageLength bytes (twice as many hex
                        // characters). The last package carries whatever remains, and its length
                        // field is set to that smaller count. For example, 600 bytes at 256 per
                        // package are sent as 256, 256 and 88.
                        if (Hashtab.Length > MaxPackageLength * 2)
                        {
                            SendHashtab = Hashtab.Substring(0, MaxPackageLength * 2);
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            Hashtab = Hashtab.Substring(MaxPackageLength * 2);
                        }
                        else
                        {
                            SendHashtab = Hashtab;
                            dataLen = FillZero(NumberToHex(Hashtab.Length / 2), 4);
                            Hashtab = "";
                        }                        
                        // The address advances by the full package size even for the last, shorter
                        // package. This works because only the last package is shorter.
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        i = i + 1;
                        CurrentPackageNum = i;
                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        // Write frames use command "64" with the payload appended, and the device
                        // replies with "E4".
                        data = aData + dataFCS + "64" + dataLen + DataAdd + SendHashtab;
                        key = MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        string revData;
                        revData = SendData();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        // An empty reply string means no acknowledgement came back. The write
                        // stops with MasterLinkSign, and earlier packages stay as they were sent.
                        if (revData.Length > 0)
                        {
                            // For an accepted E4 reply, the fields are parsed but do not affect
                            // the result. Any other reply ends the write through ErrorPackage.
                            if (CheckMID(aData, dataFCS, "E4", revData) == true)
                            {
                                int value1;
                                int value2;
                                value1 = 0;
                                value2 = HexToNum(LeftToRight(revData.Substring(12, 4)));
                                if (value2 > 0)
                                {
                                    value1 = HexToNum(LeftToRight(revData.Substring(16)));
                                }
                            }
                            else
                            {
                                return ErrorPackage(revData);
                            }
                            
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }
                    
                    //打开文件
                    if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Data")) != 0)
                    {
                        // Reached only after every table package has been acknowledged, so the
                        // table has already been written when the data area cannot be selected.
                        return AccessDataSign;
                    }
                    //Hashdata    

                    i = 0;
                    // Data addresses start again at 0, while FCS keeps counting from the table
                    // loop.
                    PackageType = "HashData";
                    // For example, 512 bytes (1024 hex characters) at 256 per package divide
                    // exactly into 2 packages, while 513 bytes need 3.
                    if ((Hashdata.Length / 2 % MaxPackageLength) == 0)
                    {
                        MaxPackageNum = System.Convert.ToInt32(Hashdata.Length / 2 / MaxPackageLength);
                    }
                    else
                    {
                        MaxPackageNum = System.Convert.ToInt32(Hashdata.Length / 2 / MaxPackageLength) + 1;
                    }

                    while (true)
                    {                        

                        // An empty data hash sends nothing, and the method still returns
                        // SuccessSign once the table has been written.
                        if (Hashdata.Length == 0)
                        {
                            break;
                        }

                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }

                        dataFCS = NumberToHex(FCS).ToUpper();

                        // The test is strictly greater, so a remainder of exactly one package goes
                        // through the else branch. Its length is then computed from what is left,
                        // which equals MaxPackageLength.
                        if (Hashdata.Length > MaxPackageLength * 2)
                        {
                            SendHashtab = Hashdata.Substring(0, MaxPackageLength * 2);
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            Hashdata = Hashdata.Substring(MaxPackageLength * 2);
                        }
                        else
                        {
                            SendHashtab = Hashdata;
                            dataLen = FillZero(NumberToHex(Hashdata.Length / 2), 4);
                            Hashdata = "";
                        }
                        
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        i = i + 1;
                        CurrentPackageNum = i;
                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        data = aData + dataFCS + "64" + dataLen + DataAdd + SendHashtab;
                        key = MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }
                        string revData;
                        revData = SendData();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        if (revData.Length > 0)
                        {
                            if (CheckMID(aData, dataFCS, "E4", revData))
                            {
                                int value1;
                                int value2;
                                value1 = 0;
                                value2 = HexToNum(LeftToRight(revData.Substring(12, 4)));
                                if (value2 > 0)
                                {
                                    value1 = HexToNum(LeftToRight(revData.Substring(16)));
                                }
                            }
                            else
                            {
                                return ErrorPackage(revData);
                            }
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }
                }
            }
            // This is reached only after both areas have been sent and acknowledged.
            return SuccessSign;
        }

        //Read Product data from device
        public int MSTProductRead(string FilePath)
        {
            // Reads the product table and data areas from the device, up to the sizes
            // HashProductMax gives, and passes them decoded from hex to ToDatabase_Product with
            // FilePath. It follows the device read step for step, except that it accepts only E3
            // replies: a D9 or any other reply ends the read through ErrorPackage.
            Hash objHash = new Hash();

            string Hashdata = "";
            string Hashtab = "";

            int i;
            int intHashdataLen;
            int intHashtabLen;
            string aData;
            string dataFCS;
            string DataAdd;
            string dataLen;

            int value;
            int value1;//ACK返回的地址
            int value2;//ACK中返回字节数（ACK中四字节放在7-0）
            string ACKData;

            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            else
            {
                if (MID == 0)
                {
                    return NoMasterID;
                }
                else
                {
                    //Product file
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
                    
                    i = 0;
                    intHashdataLen = 0;
                    intHashtabLen = 0;

                    // These are the maximum sizes in bytes from the layout file. Reading stops
                    // once this many bytes, in hex, have been collected, or when a short package
                    // arrives.
                    objHash.HashProductMax(out intHashtabLen, out intHashdataLen, ConfigFilePath + "HashProduct.xml");
                    
                    //Data field
                    aData = FillZero(NumberToHex(MID).ToUpper(), 8);
                    dataFCS = "";
                    DataAdd = "00000000";
                    dataLen = "0000";

                    //打开文件
                    if( SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Table"))!=0)
                    {
                        // Reached when the table area cannot be selected. Nothing has been sent at
                        // this point.
                        return AccessTableSign;
                    }

                    i = 0;
                    PackageType = "HashTab";
                    MaxPackageNum = UnknownPackageNum;
                    value2 = 1;
                    // These starting values pass all three exit tests, so the first request goes
                    // out whenever the table maximum is above zero.
                    ACKData = " ";
                    value = MaxPackageLength;
                    while (true)
                    {
                        // A short E3 reply ends the loop on the next pass. A zero-length one
                        // appends nothing and ends it the same way.
                        if (value < MaxPackageLength)
                        {
                            break;
                        }
                        // Reading stops once the hex reaches twice the HashProductMax byte count.
                        // The strings are passed on at whatever length the last whole package left
                        // them.
                        if (Hashtab.Length >= (intHashtabLen * 2))
                        {
                            break;
                        }
                        if ((ACKData == null) || (ACKData.Length <= 0))
                        {
                            break;
                        }

                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }
                        dataFCS = NumberToHex(FCS).ToUpper();
                        dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        i = i + 1;
                        CurrentPackageNum = i;
                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        data = aData + dataFCS + "63" + dataLen + DataAdd;
                        key = MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }
                        ACKData = SendData();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        if (ACKData.Length > 0)//并且有返回值
                        {
                            if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                            {
                                
                                value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));//有效数据长度为0，读取失败               
                                if (value > 0)
                                {                                    
                                    value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));//读出存储区域地址
                                    ACKData = ACKData.Substring(24);//截取的数据,截取hashdata返回的data（去掉包类型，address，类型）
                                    Hashtab += ACKData;//包中的数据合并
                                }
                            }
                            else//非正常ACK响应，则返回失败
                            {
                                // Any reply other than E3 aborts the read. No partial data is
                                // stored.
                                return ErrorPackage(ACKData);
                                
                            }
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }

                    //打开文件
                    if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Data")) != 0)
                    {
                        // Reached when the data area cannot be selected. The table hex already
                        // read is dropped.
                        return AccessDataSign;
                    }

                    // The data area is read from address 0 again, with FCS continuing from the
                    // table loop and the sentinels reset as before.
                    i = 0;
                    PackageType = "HashData";
                    MaxPackageNum = UnknownPackageNum;
                    value2 = 1;
                    ACKData = " ";
                    value = MaxPackageLength;
                    while (true)
                    {
                        if (value < MaxPackageLength)
                        {
                            break;
                        }
                        //RECEIVE ALL DATA     
                        if (Hashdata.Length >= (intHashdataLen * 2))
                        {
                            break;
                        }
                        if ((ACKData == null) || (ACKData.Length <= 0))
                        {
                            break;
                        }

                        FCS++;
                        if (FCS > 255)
                        {
                            FCS = 0;
                        }
                        dataFCS = NumberToHex(FCS).ToUpper();
                        dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                        DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                        i = i + 1;
                        CurrentPackageNum = i;
                        dataLen = LeftToRight(dataLen);
                        DataAdd = LeftToRight(DataAdd);
                        data = aData + dataFCS + "63" + dataLen + DataAdd;
                        key = MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }
                        ACKData = SendData();

                        if (isCancelVoid == true)
                        {
                            return CancelSign;
                        }

                        if (ACKData.Length > 0)//并且有返回值
                        {
                            if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                            {
                                value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));
                                if (value > 0)
                                {
                                    value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));

                                    ACKData = ACKData.Substring(24);
                                    Hashdata += ACKData;
                                }
                            }
                            else//非正常ACK响应，则返回失败
                            {
                                return ErrorPackage(ACKData);
                                
                            }
                        }
                        else
                        {
                            return MasterLinkSign;
                        }
                    }

                    // Hex is converted back to bytes for storage. Failures there become
                    // ToDataBaseFailedSign.
                    try
                    {
                        // Storage is attempted only after both areas have been read without an
                        // error reply, a lost link or a cancel.
                        value = objHash.ToDatabase_Product(HexStringToByteArray(Hashtab), HexStringToByteArray(Hashdata), ConfigFilePath + "HashProduct.xml", FilePath);
                    }
                    catch
                    {
                        return ToDataBaseFailedSign;
                    }
                    return SuccessSign;
                }
            }
        }

        //比较产商服务器端数据和产商设备数据表是否一致 
        //产商端
        public int MSTProductVerify(string SQL, bool CUT)
        {
            // Computes the product hashes from the SQL query with ToHashProduct, reads the same
            // number of bytes back from the device's product table and data areas, and compares
            // them. Only E3 replies are accepted on either area. It returns SuccessSign on a
            // match, VerifySign on any difference, and otherwise the status of the first failure
            // met.
            Hash objHash = new Hash();

            string Hashdata = "";
            string Hashtab = "";

            int i;
            int intHashdataLen;
            int intHashtabLen;
            string aData;
            string dataFCS;
            string DataAdd;
            string dataLen;

            // These receive the hashes computed from the query. Their byte lengths set the read
            // sizes and the package counts below.
            Byte[] ProductHashTab;
            Byte[] ProductHash;

            uint ProductTime;

            int value;
            int value1;//ACK返回的地址
            int value2;//ACK中返回字节数（ACK中四字节放在7-0）
            string ACKData;     
            
            // DeviceHashTab and DeviceHash end up holding the upper-case hex of the query hashes,
            // not device data. They serve as the trimming lengths for the strings read from the
            // device.
            string DeviceHashTab;
            string DeviceHash;            
          
            if (LockStatus.ToString() != "0")
            {
                return LockSign;
            }
            else
            {
                if (MID == 0)
                {
                    return NoMasterID;
                }
                else
                {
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
                    
                    i = 0;
                    intHashdataLen = 0;
                    intHashtabLen = 0;

                    aData = FillZero(NumberToHex(MID).ToUpper(), 8);
                    dataFCS = "";
                    DataAdd = "00000000";
                    dataLen = "0000";

                    ProductHashTab = null;
                    ProductHash = null;
                    ProductTime = 0;
                    value = objHash.ToHashProduct(out ProductHashTab, out ProductHash, SQL, ConfigFilePath + "HashProduct.xml",out ProductTime);
                    if (value == MoreHashSign && CUT == false)
                    {
                        return MoreHashSign;
                    }

                    // Device reads run only when hashing succeeded, or filled the table with CUT
                    // set. Otherwise the hashing result is returned unchanged.
                    if(value==SuccessSign || value==MoreHashSign)
                    {
                        // An empty hash ends its loop at the length test before any request is
                        // sent, and its package count is 0.
                        intHashtabLen = ProductHashTab.Length;
                        intHashdataLen = ProductHash.Length;
                    
                        //打开文件
                        if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Table")) != 0)
                        {
                            return AccessTableSign;
                        }

                        i = 0;
                        PackageType = "HashTab";
                        // This is ceiling division: 1024 bytes at 256 per package is exactly 4,
                        // and 1025 bytes gives 5.
                        if ((intHashtabLen % MaxPackageLength) == 0)
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashtabLen / MaxPackageLength);
                        }
                        else
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashtabLen / MaxPackageLength) + 1;
                        }

                        value2 = 1;
                        ACKData = " ";
                        value = MaxPackageLength;
                        // Requests go to consecutive full-package addresses until the collected
                        // hex reaches twice the expected byte count, a short reply arrives, or a
                        // reply carries no payload.
                        while (true)
                        {
                            if (value < MaxPackageLength)
                            {
                                break;
                            }
                            if ((ACKData == null) || (ACKData.Length <= 0))
                            {
                                break;
                            }
                            if (Hashtab.Length >= (intHashtabLen * 2))
                            {
                                break;
                            }
                            FCS++;
                            if (FCS > 255)
                            {
                                FCS = 0;
                            }
                            dataFCS = NumberToHex(FCS).ToUpper();
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                            i = i + 1;
                            CurrentPackageNum = i;
                            dataLen = LeftToRight(dataLen);
                            DataAdd = LeftToRight(DataAdd);
                            data = aData + dataFCS + "63" + dataLen + DataAdd;
                            key = MID.ToString() + "_" + FCS.ToString();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            ACKData = SendData();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            if (ACKData.Length > 0)//并且有返回值
                            {
                                if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                                {
                                    // Here a zero-length E3 reply is not an error. It appends
                                    // nothing and ends the loop through the short-package test.
                                    // The collected hex is then shorter than expected, so the
                                    // comparison gives VerifySign.
                                    value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));//有效数据长度为0，读取失败               
                                    if (value > 0)
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));//返回的地址,与请求的地址相同                    
                                        ACKData = ACKData.Substring(24);//截取的数据,截取hashdata返回的data（去掉包类型，address，类型）
                                        Hashtab += ACKData;//包中的数据合并
                                    }
                                }
                                else//非正常ACK响应，则返回失败
                                {
                                    // Any reply CheckMID does not accept as E3, D9 included, ends
                                    // the verify through ErrorPackage.
                                    return ErrorPackage(ACKData);
                                    
                                }
                            }
                            else
                            {
                                return MasterLinkSign;
                            }
                        }

                        //打开文件  
                        if (SetActiveFile(objHash.GetXMLPath(ConfigFilePath + "HashProduct.xml", "Data")) != 0)
                        {
                            // Reached when the data area cannot be selected. The table hex already
                            // read is not compared.
                            return AccessDataSign;
                        }

                        // Data addresses restart at 0, while FCS continues from the table loop.
                        i = 0;
                        PackageType = "HashData";
                        if ((intHashdataLen % MaxPackageLength) == 0)
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashdataLen / MaxPackageLength);
                        }
                        else
                        {
                            MaxPackageNum = System.Convert.ToInt32(intHashdataLen / MaxPackageLength) + 1;
                        }

                        value2 = 1;
                        ACKData = " ";
                        value = MaxPackageLength;
                        // The data loop checks the same three exits in the same order as the table
                        // loop. Its target is the expected data length, so it can take a different
                        // number of packages.
                        while (true)
                        {
                            if (value < MaxPackageLength)
                            {
                                break;
                            }
                            if ((ACKData == null) || (ACKData.Length <= 0))
                            {
                                break;
                            }
                            //RECEIVE ALL DATA     
                            if (Hashdata.Length >= (intHashdataLen * 2))
                            {
                                break;
                            }
                            FCS++;
                            if (FCS > 255)
                            {
                                FCS = 0;
                            }
                            dataFCS = NumberToHex(FCS).ToUpper();
                            dataLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            DataAdd = FillZero(NumberToHex(i * MaxPackageLength), 8);
                            i = i + 1;
                            CurrentPackageNum = i;
                            dataLen = LeftToRight(dataLen);
                            DataAdd = LeftToRight(DataAdd);
                            data = aData + dataFCS + "63" + dataLen + DataAdd;
                            key = MID.ToString() + "_" + FCS.ToString();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }
                            ACKData = SendData();

                            if (isCancelVoid == true)
                            {
                                return CancelSign;
                            }

                            if (ACKData.Length > 0)//并且有返回值
                            {
                                if (CheckMID(aData, dataFCS, "E3", ACKData) == true)
                                {
                                    value = HexToNum(LeftToRight(ACKData.Substring(12, 4)));
                                    if (value > 0)
                                    {
                                        value1 = HexToNum(LeftToRight(ACKData.Substring(16, 8)));

                                        ACKData = ACKData.Substring(24);
                                        Hashdata += ACKData;
                                    }
                                }
                                else//非正常ACK响应，则返回失败
                                {
                                    return ErrorPackage(ACKData);
                                    
                                }
                            }
                            else
                            {
                                return MasterLinkSign;
                            }
                        }
                        DeviceHashTab = ByteArrayToHexString(ProductHashTab).ToUpper();
                        DeviceHash = ByteArrayToHexString(ProductHash).ToUpper();
                        // The device always answers in whole packages, so the collected hex can
                        // run past the expected length. It is cut to the database length before
                        // comparing. Only the leading bytes are checked.
                        if (Hashtab.Length > DeviceHashTab.Length) Hashtab = Hashtab.Substring(0, DeviceHashTab.Length);
                        if (Hashdata.Length > DeviceHash.Length) Hashdata = Hashdata.Substring(0, DeviceHash.Length);
                        // The comparison is made on upper-case hex. Both the table and the data
                        // must match for SuccessSign; any difference returns VerifySign.
                        if (ByteArrayToHexString(ProductHashTab).ToUpper() == Hashtab && ByteArrayToHexString(ProductHash).ToUpper() == Hashdata)
                        {
                            return SuccessSign;
                        }
                        else
                        {
                            return VerifySign;
                        }
                    }
                    else
                    {
                        return value;
                    }
                }
            }
        }
    }
}

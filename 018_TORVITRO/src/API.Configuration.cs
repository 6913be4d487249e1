/*
 * Moves a device's configuration image, held in EepromDATA as a hex string with two characters per
 * byte, between the device, a file, a database row and an XML entry file, and uploads hash table
 * and data files through the master. The device methods put a request frame in the shared data and
 * key fields, bump the shared FCS sequence counter, call SendData and parse the reply at fixed hex
 * offsets. CfgRead or CfgLoadDatabase fill EepromDATA, and CfgVerify, CfgSaveDatabase, CfgGetEntry
 * and CfgSetEntry then work on it. Lengths from the XML templates are byte counts and are doubled
 * when applied to hex strings.
 */
using System;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;

namespace TORVITRO {
    public partial class API : iAPI
    {
        /// <summary>
        /// Reads the whole configuration image from the device, packet by packet, into EepromDATA;
        /// EepromDATA is replaced only when the read completes without error or cancellation.
        /// </summary>
        public int CfgRead()
        {
            // Device operations run only while LockStatus renders as "0"; any other status returns
            // LockSign at once.
            if (LockStatus.ToString() == "0")
            {
                // The checks run in this order and the first failure is returned; DeviceType 1
                // frames carry no DID, so only other types need a nonzero DID.
                if (MID == 0) return NoMasterID;
                if (DeviceType == 0) return NoDeviceTypeSign;
                if (DeviceType != 1 && DID == 0) return DidNotFoundSign;
                InitData();
                int TotalLength = 0;
                int CurrentLength = 0;
                int PackageLength = 0;
                int DataBaseLength = 0;
                String ReadDATA = "";
                try
                {
                    // XMLEeprom fills the byte counts used below from DeviceInfoAll.xml:
                    // TotalLength caps the image, PackageLength is requested per packet, and
                    // DataBaseLength matters only to CfgVerify. Any exception is reported as
                    // XmlConfigSign before anything is sent.
                    XMLEeprom(ConfigFilePath + "DeviceInfoAll.xml", ref TotalLength, ref CurrentLength, ref PackageLength, ref DataBaseLength);
                }
                catch
                {
                    return XmlConfigSign;
                }

                String ADR;

                // FCS is a shared sequence byte: each request increments it and wraps 256 back to
                // 0, so it stays within 0..255 and, joined with MID, forms the request key.
                FCS++;
                if (FCS > 255) FCS = 0;
                String _FCS = NumberToHex(FCS).ToUpper();
                String _MID = FillZero(NumberToHex(MID).ToUpper(),8);
                String _Count = "0000";
                String _Size = "00000000";
                String _DID = "00000000";
                // The DID is padded to 8 hex characters and passed through LeftToRight, while the
                // MID is only padded; _MID is used unchanged both in the frame and in CheckMID.
                _DID = FillZero(NumberToHex(DID), 8);
                _DID = LeftToRight(_DID);
                int PackageCount = 0;
                // The packet total is not known before a read, so MaxPackageNum is set to
                // UnknownPackageNum while CurrentPackageNum tracks the 1-based packet index.
                MaxPackageNum = UnknownPackageNum;
                int DeviceLength = 1;
                // ReceiveData starts as a single space and _Count as "0000" so the loop condition
                // holds on the first pass.
                String ReceiveData = " ";
                // MaxLength later holds the payload length the device reported; the loop continues
                // only while it is at least the requested count, so a short or zero-length reply
                // ends the read, as does reaching TotalLength bytes. Example: TotalLength 1000 and
                // PackageLength 256 request offsets 0, 256, 512 and 768; after the fourth full
                // reply ReadDATA holds 2048 hex characters, the loop stops and the result is
                // trimmed to 2000.
                int MaxLength = MaxPackageLength;

                while (ReceiveData != null && ReceiveData.Length > 0 && MaxLength >= (Int32)HexToNum(LeftToRight(_Count)) && ReadDATA.Length < TotalLength * 2)
                {
                    FCS++;
                    if (FCS > 255) FCS = 0;
                    _FCS = NumberToHex(FCS).ToUpper();
                    _Count = FillZero(NumberToHex(PackageLength), 4);
                    // The offset field is computed from PackageCount before it is incremented, so
                    // the first packet asks for offset 0 and each next one starts PackageLength
                    // bytes further on.
                    _Size = FillZero(NumberToHex(PackageCount * PackageLength), 8);
                    PackageCount++;
                    CurrentPackageNum = PackageCount;
                    _Count = LeftToRight(_Count);
                    _Size = LeftToRight(_Size);
                    // DeviceType 1 uses request code 52 with no DID field; every other type uses
                    // 5A and inserts the DID, which moves the reply fields 8 hex characters
                    // further along.
                    if (DeviceType == 1)
                    {
                        data = _MID + _FCS + "52" + _Count + _Size;
                    }
                    else
                    {
                        data = _MID + _FCS + "5A" + _DID + _Count + _Size;
                    }
                  
                    if (PackageCount == 15) PackageCount = 15;
                    // SendData takes no arguments, so data and key must be assigned before each
                    // call; key is the MID and current FCS in decimal joined by an underscore.
                    key = MID.ToString() + "_" + FCS.ToString();
                    // Cancellation is checked both before and after SendData, so a cancel raised
                    // while waiting discards the reply and leaves EepromDATA unchanged.
                    if (isCancelVoid) return CancelSign;
                    String Rev = SendData();
                    if (isCancelVoid) return CancelSign;
                    // An empty reply ends the read with MasterLinkSign; a reply carrying neither
                    // expected code is handed to ErrorPackage.
                    if (Rev.Length > 0)
                    {
                        // Each accepted reply code is the request code with 0x80 set (52 to D2, 5A
                        // to DA). In a D2 reply the length is the 4 hex characters at offset 12,
                        // the address the 8 at offset 16, and the payload everything from offset
                        // 24.
                        if (CheckMID(_MID, _FCS, "D2", Rev))
                        {
                            MaxLength = (Int32)HexToNum(LeftToRight(Rev.Substring(12, 4)));
                            if (MaxLength > 0)
                            {
                                ADR = Rev.Substring(16, 8);
                                DeviceLength = (Int32)HexToNum(LeftToRight(ADR));
                                ReceiveData = Rev.Substring(24);
                                ReadDATA += ReceiveData;
                            }
                        }
                        else if (CheckMID(_MID, _FCS, "DA", Rev))
                        {
                            // A DA reply carries the 8-character DID at offset 12, so its length,
                            // address and payload each start 8 characters later than in D2.
                            int DID0 = HexToNum(LeftToRight(Rev.Substring(12, 8)));
                            MaxLength = (Int32)HexToNum(LeftToRight(Rev.Substring(20, 4)));
                            if (MaxLength > 0)
                            {
                                DeviceLength = (Int32)HexToNum((Rev.Substring(24, 8))); //因DID為Big Endian, Data區為Little Endian, 所以此處需特殊轉換
                                ReceiveData = Rev.Substring(32);
                                ReadDATA += ReceiveData;
                            }
                        }
                        else return ErrorPackage(Rev);

                    }
                    else return MasterLinkSign;
                }
                // The last full packet can run past TotalLength, so the hex text is cut to exactly
                // TotalLength bytes before it replaces EepromDATA.
                if (ReadDATA.Length > TotalLength * 2) ReadDATA = ReadDATA.Substring(0, TotalLength * 2);
                EepromDATA = ReadDATA;
                return SuccessSign;
            }
            else return LockSign;
            
        }
        /// <summary>
        /// Loads EepromDATA from a binary file instead of the device, turning each byte into two
        /// hex characters and trimming to TotalLength bytes. Only a nonzero DeviceType and readable
        /// XML lengths are required; no lock, MID or DID check is made and nothing is sent.
        /// </summary>
        public int CfgRead(String SFile)
        {
            if (DeviceType == 0) return NoDeviceTypeSign;
            int TotalLength = 0;
            int CurrentLength = 0;
            int PackageLength = 0;
            int DataBaseLength = 0;
            try
            {
                XMLEeprom(ConfigFilePath + "DeviceInfoAll.xml", ref TotalLength, ref CurrentLength, ref PackageLength, ref DataBaseLength);
            }
            catch
            {
                return XmlConfigSign;
            }
            String ReadDATA = "";
            try
            {
                
                // A null or empty path, or any exception while reading, leaves ReadDATA empty, and
                // SuccessSign is still returned with EepromDATA set to an empty string.
                if (SFile != null && SFile.Length > 0) ReadDATA = ByteArrayToHexString(System.IO.File.ReadAllBytes(SFile));
                if (ReadDATA.Length > TotalLength * 2) ReadDATA = ReadDATA.Substring(0, TotalLength * 2);
            }
            catch { }
            EepromDATA = ReadDATA;
            return SuccessSign;
            
        }
        /// <summary>
        /// Reads the image back from the device the same way CfgRead does and compares it with
        /// EepromDATA, returning VerifySign on any difference. EepromDATA must be non-empty, else
        /// EepromSign, and the same lock, MID, DeviceType and DID checks apply.
        /// </summary>
        public int CfgVerify()
        {
            if (LockStatus.ToString() == "0")
            {
                if (EepromDATA.Length > 0)
                {
                    if (MID == 0) return NoMasterID;
                    if (DeviceType == 0) return NoDeviceTypeSign;
                    if (DeviceType != 1 && DID == 0) return DidNotFoundSign;
                    InitData();
                    int TotalLength = 0;
                    int CurrentLength = 0;
                    int PackageLength = 0;
                    int DataBaseLength = 0;
                    String ReadDATA = "";
                    try
                    {
                        XMLEeprom(ConfigFilePath + "DeviceInfoAll.xml", ref TotalLength, ref CurrentLength, ref PackageLength, ref DataBaseLength);
                    }
                    catch
                    {
                        return XmlConfigSign;
                    }
                    String ADR;

                    FCS++;
                    if (FCS > 255) FCS = 0;
                    String _FCS = NumberToHex(FCS).ToUpper();
                    String _MID = FillZero(NumberToHex(MID).ToUpper(), 8);
                    String _Count = "0000";
                    String _Size = "00000000";
                    String _DID = "00000000";
                    _DID = FillZero(NumberToHex(DID), 8);
                    _DID = LeftToRight(_DID);

                    // Unlike CfgRead, the packet total is known here: EepromDATA's byte count
                    // divided by PackageLength, rounded up. Example: 2000 hex characters are 1000
                    // bytes; with PackageLength 256 that is 3 remainder 232, so MaxPackageNum is
                    // 4.
                    int EepromDATALen = System.Convert.ToInt32(EepromDATA.Length / 2);
                    if (EepromDATALen % PackageLength == 0)
                        MaxPackageNum = System.Convert.ToInt32(EepromDATALen / PackageLength);
                    else
                        MaxPackageNum = System.Convert.ToInt32(EepromDATALen / PackageLength) + 1;
                    int PackageCount = 0;
                    int DeviceLength = 1;
                    String ReceiveData = " ";
                    // MaxLength starts as the packet total so the first loop test passes; from the
                    // first reply on it holds the device's reported length, exactly as in CfgRead.
                    int MaxLength = MaxPackageNum;

                    while (ReceiveData != null && ReceiveData.Length > 0 && MaxLength >= (Int32)HexToNum(LeftToRight(_Count)) && ReadDATA.Length < TotalLength * 2)
                    {
                        FCS++;
                        if (FCS > 255) FCS = 0;
                        _FCS = NumberToHex(FCS).ToUpper();
                        _Count = FillZero(NumberToHex(PackageLength), 4);
                        _Size = FillZero(NumberToHex(PackageCount * PackageLength), 8);
                        PackageCount++;
                        CurrentPackageNum = PackageCount;
                        _Count = LeftToRight(_Count);
                        _Size = LeftToRight(_Size);
                        if (DeviceType == 1)
                        {
                            data = _MID + _FCS + "52" + _Count + _Size;
                        }
                        else
                        {
                            data = _MID + _FCS + "5A" + _DID + _Count + _Size;
                        }
                        

                        key = MID.ToString() + "_" + FCS.ToString();
                        if (isCancelVoid) return CancelSign;
                        String Rev = SendData();
                        if (isCancelVoid) return CancelSign;
                        if (Rev.Length > 0)
                        {
                            if (CheckMID(_MID, _FCS, "D2", Rev))
                            {
                                MaxLength = (Int32)HexToNum(LeftToRight(Rev.Substring(12, 4)));
                                if (MaxLength > 0)
                                {
                                    ADR = Rev.Substring(16, 8);
                                    DeviceLength = (Int32)HexToNum(LeftToRight(ADR));
                                    ReceiveData = Rev.Substring(24);
                                    ReadDATA += ReceiveData;
                                }
                            }
                            else if (CheckMID(_MID, _FCS, "DA", Rev))
                            {
                                int DID0 = HexToNum(LeftToRight(Rev.Substring(12, 8)));
                                MaxLength = (Int32)HexToNum(LeftToRight(Rev.Substring(20, 4)));
                                if (MaxLength > 0)
                                {
                                    DeviceLength = (Int32)HexToNum((Rev.Substring(24, 8))); //因DID為Big Endian, Data區為Little Endian, 所以此處需特殊轉換
                                    ReceiveData = Rev.Substring(32);
                                    ReadDATA += ReceiveData;
                                }
                            }
                            else return ErrorPackage(Rev);

                        }
                        else return MasterLinkSign;
                    }
                    // The read-back is trimmed to TotalLength bytes as in CfgRead before the
                    // comparison.
                    if (ReadDATA.Length > TotalLength * 2) ReadDATA = ReadDATA.Substring(0, TotalLength * 2);                    
                    
                    // When the read-back is longer than DataBaseLength bytes it loses that many
                    // leading bytes; a shorter one is kept as read.
                    if (ReadDATA.Length > DataBaseLength * 2) ReadDATA = ReadDATA.Substring(DataBaseLength * 2);
                    // EepromDATA is cut at the same DataBaseLength-byte offset, so that prefix
                    // never takes part and the remainder must match character for character,
                    // including its length.
                    if (EepromDATA.Substring(DataBaseLength * 2) == ReadDATA)
                    {
                        return SuccessSign;
                    }
                    else return VerifySign; 
                }
                else return EepromSign;
            }
            else return LockSign;
            
        }
        /// <summary>
        /// Replaces EepromDATA with the text stored in the Device row whose subid equals DID: Flag
        /// 0 reads the config column and any other Flag reads tmpconfig.
        /// </summary>
        public int CfgLoadDatabase(int Flag)
        {
                // isnull turns a NULL column into an empty string, which then counts as no data.
                string qry = "select isnull([{0}],'') from Device where subid={1}";
                if (Flag == 0)
                {
                    qry=String.Format(qry, "config", DID);
                }
                else
                {
                    qry=String.Format(qry, "tmpconfig", DID);
                }

                string tmp = "";
                try
                {
                    if (DatabaseConnection == API.ConnectionType.ODBC)
                    {
                        object qryScalar = SqlHelper.ExecuteScalar(System.Data.CommandType.Text, qry);
                        // ODBC connections go through SqlHelper and every other connection type
                        // through OledbHelper; a null scalar becomes an empty string.
                        tmp= qryScalar == null ? "" : qryScalar.ToString();
                    }
                    else
                    {
                        object qryScalar = OledbHelper.ExecuteScalar(System.Data.CommandType.Text, qry);
                        tmp = qryScalar == null ? "" : qryScalar.ToString();
                    }
                }
                catch
                {
                    return DataBaseSign;
                }
                // An empty result returns EmptySign and leaves EepromDATA as it was; any database
                // exception returns DataBaseSign.
                if (tmp.Length > 0)
                {
                    EepromDATA = tmp;
                    return SuccessSign;
                }
                else return EmptySign;
        }
        /// <summary>
        /// Writes EepromDATA into the config column (Flag 0) or the tmpconfig column (any other
        /// Flag) of the Device row whose subid equals DID. An empty EepromDATA returns EepromSign
        /// without touching the database.
        /// </summary>
        public int CfgSaveDatabase(int Flag)
        {
            if (EepromDATA.Length > 0)
            {
                string qry = "update Device set {0}='{1}' where subid={2}";
                // Each single quote is doubled so the value stays inside the quoted SQL literal
                // built below.
                string safeData = EepromDATA.Replace("'", "''");
                if (Flag == 0)
                {
                    qry = String.Format(qry, "config", safeData, DID);
                }
                else
                {
                    qry = String.Format(qry, "tmpconfig", safeData, DID);
                }


                int tmp = 0;
                try
                {
                    if (DatabaseConnection == API.ConnectionType.ODBC)
                        tmp = SqlHelper.ExecuteNonQuery(System.Data.CommandType.Text, qry);
                    else
                        tmp = OledbHelper.ExecuteNonQuery(System.Data.CommandType.Text, qry);
                }
                catch
                {
                    return DataBaseSign;
                }
                // The affected-row count decides the result: zero, for example when no row has
                // that subid, gives EmptySign rather than DataBaseSign.
                if (tmp > 0)
                {
                    return SuccessSign;
                }
                else return EmptySign;
            }
            else return EepromSign;
        }
        /// <summary>
        /// Expands EepromDATA into an XML file at xmlPath with one element per field described in
        /// DeviceInfo plus DeviceType .xml, each holding the decoded value in a Data attribute. A
        /// non-empty EepromDATA and a nonzero DeviceType are required.
        /// </summary>
        public int CfgGetEntry(String xmlPath)
        {
            if (EepromDATA.Length <= 0) return EepromSign;
            if (DeviceType==0) return NoDeviceTypeSign;
            XmlDocument doc = new XmlDocument();
            // XmlResolver is set to null so external resources referenced by the template are not
            // resolved while it loads.
            doc.XmlResolver = null;
            try
            {
                doc.Load(ConfigFilePath + "DeviceInfo" + DeviceType.ToString() + ".xml");
            }
            catch
            {
                return XmlConfigSign;
            }
            XmlNode root = null;
            XmlNodeList nodes = null;
            root = doc.SelectSingleNode("Configuration");

            // A missing Configuration root, or one with no children, returns XmlConfigSign; each
            // Element child describes one field by Name, Type, Mask, Shift, Addr as a byte offset
            // and Size as a byte count.
            if (root == null || root.ChildNodes.Count <= 0) return XmlConfigSign;

            nodes = root.SelectNodes("Element");
            XmlDocument Configdoc = new XmlDocument();
            Configdoc.XmlResolver = null;

            // The output file is created or overwritten with an empty Configuration root and
            // reloaded, so earlier contents of xmlPath are discarded and fields are appended to
            // that root.
            XmlTextWriter xmlWriter = new XmlTextWriter(xmlPath, Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("Configuration");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndDocument();
            xmlWriter.Close();
            Configdoc.Load(xmlPath);
            XmlNode root2 = Configdoc.DocumentElement;

            String eName = "";
            String eType = "";
            String eMask = "";
            Int32 eShift = 0;
            Int32 eAddr = 0;
            Int32 eSize = 0;
            String eData = "";
            eData = EepromDATA;
            String buffer = "";
            for (Int32 i = 0; i < nodes.Count; i++)
            {
                String text = "";
                // Name, Type, Mask, Shift and Addr are read without a guard, so an Element lacking
                // any of them throws out of the method.
                buffer = nodes[i].Attributes["Name"].Value;
                eName = buffer;
                buffer = nodes[i].Attributes["Type"].Value;
                eType = buffer;
                buffer = nodes[i].Attributes["Mask"].Value;
                eMask = buffer;
                buffer = nodes[i].Attributes["Shift"].Value;
                eShift = System.Convert.ToInt32(buffer);
                buffer = nodes[i].Attributes["Addr"].Value;
                eAddr = System.Convert.ToInt32(buffer);
                // A Size attribute that is absent throws inside this try and is swallowed, so
                // eSize keeps the previous Element's value, or 0 for the first.
                try
                {
                    buffer = nodes[i].Attributes["Size"].Value;
                    eSize = System.Convert.ToInt32(buffer);                    
                }
                catch
                {
                }
                // @ and # are removed from the Name before it becomes the element name;
                // CfgSetEntry applies the same removal when looking the element up.
                eName = eName.Replace("@", "").Replace("#", "");
                if (eType.ToUpper() == "STRING")
                {
                    try
                    {
                        // Addr and Size are in bytes, so both are doubled to index the hex text; a
                        // slice past the end of EepromDATA is caught and leaves text empty.
                        text = eData.Substring(eAddr * 2, eSize * 2);
                    }
                    catch
                    {
                    }
                    text = ByteToString(HexStringToByteArray(text));
                }
                else if (eType.ToUpper() == "UINT32")
                {
                    try
                    {
                        text = eData.Substring(eAddr * 2, eSize * 2);
                    }
                    catch
                    {
                    }
                    // Numeric fields are shifted down first and masked afterwards, so the Mask is
                    // given unshifted. Example: a field decoding to 0x34 with Shift 4 and Mask 0F
                    // gives 0x34 >> 4 = 3, then 3 & 0x0F = 3.
                    Int32 _data = HexToNum(LeftToRight(text));
                    _data >>= eShift;
                    _data &= HexToNum(eMask);
                    try
                    {
                        // If the masked value is negative, ToUInt64 throws, the exception is
                        // swallowed and text keeps the raw hex slice instead of a number.
                        text = System.Convert.ToUInt64(_data).ToString();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        text = eData.Substring(eAddr * 2, eSize * 2);
                    }
                    catch
                    {
                    }
                    // Types other than STRING and UINT32 decode the same way but print the signed
                    // Int32 result, so a value with the top bit set appears negative.
                    Int32 _data = HexToNum(LeftToRight(text));
                    _data >>= eShift;
                    _data &= HexToNum(eMask);
                    text = _data.ToString();                    
                }

                // Each field becomes a child of the root, in template order, named after the
                // stripped Name.
                XmlElement nElement = Configdoc.CreateElement(eName);
                
                nElement.SetAttribute("Data", text);
                root2.AppendChild(nElement);
            }
            // Until this Save, xmlPath holds only the empty root, so an exception inside the loop
            // leaves just that empty document on disk.
            Configdoc.Save(xmlPath);
            return SuccessSign;
            
        }
        /// <summary>
        /// Rebuilds EepromDATA from the Data values in the XML file at xmlPath, using DeviceInfo
        /// plus DeviceType .xml for each field's layout. Bytes of fields not listed in xmlPath, and
        /// any gaps between fields, are copied unchanged from the current EepromDATA.
        /// </summary>
        public int CfgSetEntry(String xmlPath)
        {
            if (DeviceType==0) return NoDeviceTypeSign;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(ConfigFilePath + "DeviceInfo" + DeviceType.ToString() + ".xml");
            }
            catch
            {
                return XmlConfigSign;
            }
            XmlNode root = null;
            XmlNodeList nodes = null;
            root = doc.SelectSingleNode("Configuration");

            if (root == null || root.ChildNodes.Count <= 0) return XmlConfigSign;

            nodes = root.SelectNodes("Element");
            XmlDocument Configdoc = new XmlDocument();
            Configdoc.XmlResolver = null;

            // xmlPath is loaded without a try, so a missing or malformed file throws out of the
            // method; a Configuration root that is missing or empty returns -1.
            Configdoc.Load(xmlPath);
            XmlNode root2 = Configdoc.SelectSingleNode("Configuration");
            XmlNode node;

            if (root2 == null || root2.ChildNodes.Count <= 0) return -1;

            String eName = "";
            String eType = "";
            String eMask = "";
            Int32 eShift = 0;
            Int32 eAddr = 0;
            Int32 eSize = 0;
            String nData = "";
            String buffer = "";
            // nData is built left to right in template order: for each field found, the old bytes
            // up to its Addr are copied in and the encoded field appended. Fields land at their
            // Addr only when Elements are listed in ascending Addr order; only BOOL fields merge
            // when they share an address.
            for (Int32 i = 0; i < nodes.Count; i++)
            {
                String text = "";
                buffer = nodes[i].Attributes["Name"].Value;
                eName = buffer;
                buffer = nodes[i].Attributes["Type"].Value;
                eType = buffer;
                buffer = nodes[i].Attributes["Mask"].Value;
                eMask = buffer;
                buffer = nodes[i].Attributes["Shift"].Value;
                eShift = System.Convert.ToInt32(buffer);
                buffer = nodes[i].Attributes["Addr"].Value;
                eAddr = System.Convert.ToInt32(buffer);
                // When Size is absent, eSize keeps the previous Element's value, as in
                // CfgGetEntry.
                if (nodes[i].Attributes["Size"] != null)
                {
                    buffer = nodes[i].Attributes["Size"].Value;
                    eSize = System.Convert.ToInt32(buffer);
                }
                eName = eName.Replace("@", "").Replace("#", "");
                // A field whose element is not found in xmlPath adds nothing here; its old bytes
                // are picked up by the next gap copy or by the final tail copy.
                node = root2.SelectSingleNode(eName);
                if (node != null)
                {
                    // The element must carry a Data attribute; otherwise reading it throws.
                    text = node.Attributes["Data"].Value;
                    if (eType.ToUpper() == "STRING")
                    {
                        // Strings are padded with NUL to eSize characters. Longer strings are
                        // truncated to eSize characters.
                        if (text.Length > eSize) text = text.Substring(0, eSize);
                        if (text.Length < eSize )
                        {
                            for (Int32 j = text.Length; j < eSize ; j++)
                            {
                                text += "\0";
                            }
                        }
                        text = ByteArrayToHexString(StringToByte(text));
                    }
                    else if (eType.ToUpper() == "BOOL")
                    {
                        // The first BOOL at an address, which nData has not yet passed, is encoded
                        // from its own masked and shifted bits alone, so other bits there start as
                        // zero and the hex is not padded to eSize. A later BOOL at the same Addr
                        // takes the else branch: it decodes the eSize bytes already written,
                        // clears its mask bits and ORs in its value. Example: Mask 1, Shift 0,
                        // value 1 writes 1; then Mask 1, Shift 3, value 1 gives 1 | 8 = 9.
                        if (nData.Length <= eAddr * 2)
                        {
                            Int32 _data = System.Convert.ToInt32(text);
                            _data = (_data & HexToNum(eMask)) << eShift;
                            text = LeftToRight(NumberToHex(_data));
                        }
                        else
                        {
                            Int32 _nData = HexToNum(LeftToRight(nData.Substring(eAddr * 2, eSize * 2)));
                            Int32 _data = System.Convert.ToInt32(text);
                            _nData &= ~(HexToNum(eMask) << eShift);
                            _nData |= (_data & HexToNum(eMask))<<eShift;
                            // nData is cut back to Addr so the merged value replaces the bytes
                            // written there earlier; anything already appended after those bytes
                            // is dropped as well.
                            nData = nData.Substring(0, eAddr * 2);
                            text = LeftToRight(NumberToHex(_nData));
                        }
                    }
                    else
                    {
                        // Other types are masked and then shifted up, so the Mask in the template
                        // is given unshifted, as in CfgGetEntry. The value is padded to eSize
                        // bytes and then byte-swapped to little-endian.
                        UInt32 _data = System.Convert.ToUInt32(text);
                        _data = (UInt32)(_data & HexToNum(eMask));
                        _data <<= eShift;
                        text = LeftToRight(FillZero(NumberToHex(System.Convert.ToUInt32(_data)), eSize * 2));
                    }
                    // Gap bytes are taken from EepromDATA at the same offset nData has reached,
                    // since nData follows the old image's layout up to this point.
                    if (nData.Length < eAddr * 2)
                    {
                        int unknownLen = 0;
                        unknownLen = eAddr * 2 - nData.Length;
                        String unKnownData = "";
                        unKnownData = EepromDATA.Substring(nData.Length, unknownLen);
                        nData += unKnownData;
                    }
                    nData += text;
                }
            }
            // The old image's tail beyond the last written field is appended, so the rebuilt image
            // is never shorter than before; it can be longer if a field ran past the old end.
            if (nData.Length < EepromDATA.Length)
            {
                int unknownLen = 0;
                unknownLen = EepromDATA.Length - nData.Length;
                String unKnownData = "";
                unKnownData = EepromDATA.Substring(nData.Length, unknownLen);
                nData += unKnownData;
            }
            EepromDATA = nData;
            return SuccessSign;
        }

        /// <summary>
        /// Asks the master to make Dfile its active file with request code 60, and succeeds only if
        /// the E0 reply echoes the same name, compared case-insensitively. The lock status must be
        /// "0" and MID nonzero; DeviceType and DID are not checked.
        /// </summary>
        public int SetActiveFile(String Dfile)
        {
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                String _FCS = NumberToHex(FCS).ToUpper();
                String _MID = FillZero(NumberToHex(MID).ToUpper(), 8);
                String _Data = "";
                String _Len = "0000";
                // The length field counts the characters of Dfile, zero-filled to 4 hex
                // characters; an empty name sends length 0000 and no payload, and a two-character
                // name sends length 2.
                if (Dfile.Length > 0)
                {
                    _Data = ByteArrayToHexString(StringToByte(Dfile));
                    _Len = FillZero(NumberToHex(Dfile.Length).ToUpper(), 4);
                }
                _Len = LeftToRight(_Len); 
                data = _MID + _FCS + "60" + _Len + _Data;
                key = MID.ToString() + "_" + FCS.ToString();


                if (isCancelVoid) return CancelSign;
                String Rev = SendData();

                if (isCancelVoid) return CancelSign;

                if (Rev.Length > 0)
                {
                    try
                    {
                        if (CheckMID(_MID, _FCS, "E0", Rev))
                        {
                            String Dfile2 = "";
                            // The E0 reply carries a length at offset 12 and the name from offset
                            // 16; a zero length leaves the echoed name empty, which fails unless
                            // Dfile was empty too. Any parsing exception is reported through
                            // ErrorPackage.
                            Int32 RspLen = HexToNum(LeftToRight(Rev.Substring(12, 4)));
                            if (RspLen > 0)
                            {
                                Dfile2 = ByteToString(HexStringToByteArray(Rev.Substring(16)));                    
                            }

                            if (Dfile2.ToLower() == Dfile.ToLower()) return SuccessSign;
                            else
                                return ErrorPackage(Rev);
                        }
                        else return ErrorPackage(Rev);
                    }
                    catch { return ErrorPackage(Rev); }
                }
                else return MasterLinkSign;

            }
            else return LockSign;
        }
        /// <summary>
        /// Passes SQL and HashDevice.xml to Hash.ToHashDevice, which yields a table byte array and
        /// a data byte array, then uploads each to the file the master activates through
        /// SetActiveFile, table first. Each image goes out in chunks of at most MaxPackageLength
        /// bytes with request code 64.
        /// </summary>
        public int MSTDeviceWrite(String SQL, bool CUT)
        {
            Hash hash = new Hash();
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                // isOperateFile is set and GlobalVarible(true) is called before hashing; an
                // exception from GlobalVarible is reported as XmlConfigSign.
                isOperateFile = true;
                try
                {
                    GlobalVarible(true);
                }
                catch
                {
                    return XmlConfigSign;
                }
                Byte[] Table;
                Byte[] Data;
                UInt32 Count;
                int rtn = hash.ToHashDevice(out Table, out Data, SQL, ConfigFilePath + "HashDevice.xml", out Count);

                // When hashing reports MoreHashSign, the upload stops unless CUT is set. With CUT
                // set, the records that fitted are uploaded.
                if (rtn == MoreHashSign && !CUT) return MoreHashSign;

                // Any hash result other than SuccessSign or MoreHashSign is returned unchanged
                // without contacting the master.
                if (rtn == SuccessSign || rtn == MoreHashSign)
                {
                    String tString, dString, _MID, _FCS, dData, sData;
                    tString = ByteArrayToHexString(Table);
                    dString = ByteArrayToHexString(Data);
                    _MID = FillZero(NumberToHex(this.MID).ToUpper(), 8);
                    _FCS = "";
                    dData = "";
                    sData = "00000000";
                    String tData = "00000000";
                    String tLen = "0000";

                    // SetActiveFile's result is compared with zero; anything else aborts with
                    // AccessTableSign before table data is sent, and the data file is handled the
                    // same way with AccessDataSign.
                    int result = SetActiveFile(hash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Table"));
                    if (result != 0) return AccessTableSign;
                    int PackageCount = 0;
                    // PackageType and MaxPackageNum describe the current upload; MaxPackageNum is
                    // the table size in bytes divided by MaxPackageLength, rounded up. Example: a
                    // 600-byte table with MaxPackageLength 256 gives 3 packets of 256, 256 and 88
                    // bytes at offsets 0, 256 and 512.
                    PackageType = "HashTab";
                    //根據資料長度和最大封包計算回傳的最大數量
                    if (tString.Length / 2 % MaxPackageLength == 0)
                        MaxPackageNum = System.Convert.ToInt32(tString.Length / 2 / MaxPackageLength);
                    else
                        MaxPackageNum = System.Convert.ToInt32(tString.Length / 2 / MaxPackageLength) + 1;


                    // An empty table sends no packets, although its file has already been
                    // activated.
                    if (tString.Length > 0)
                    {
                        while(tString.Length>0)
                        {
                            FCS++;
                            if (FCS > 255) FCS = 0;
                            _FCS = NumberToHex(FCS).ToUpper();
                            // Each pass takes the next chunk off the front of tString until it is
                            // empty; a full chunk carries MaxPackageLength as its length and only
                            // the final one a shorter count.
                            if (tString.Length > MaxPackageLength * 2)
                            {
                                dData = tString.Substring(0, MaxPackageLength * 2);
                                tLen = FillZero(NumberToHex(MaxPackageLength), 4);
                                tString = tString.Substring(MaxPackageLength * 2);
                            }
                            else
                            {
                                dData = tString;
                                tLen = FillZero(NumberToHex(tString.Length / 2), 4);
                                tString = "";
                            }

                            // The offset is computed from PackageCount before the increment, so
                            // chunk n starts n times MaxPackageLength bytes into the file.
                            tData = FillZero(NumberToHex((PackageCount) * MaxPackageLength), 8);
                            PackageCount++;
                            CurrentPackageNum = PackageCount;
                            tLen = LeftToRight(tLen);
                            tData = LeftToRight(tData);
                            data = _MID + _FCS + "64" + tLen + tData + dData;
                            key = this.MID.ToString() + "_" + FCS.ToString();
                            if (isCancelVoid) return CancelSign;
                            String Rev = SendData();
                            if (isCancelVoid) return CancelSign;
                            if (Rev.Length > 0)
                            {
                                // Either an E4 reply or a DB reply lets the upload continue, so
                                // only the reply code decides whether the next chunk is sent; any
                                // other reply ends the upload through ErrorPackage.
                                if (CheckMID(_MID, _FCS, "E4", Rev))
                                {
                                    Int32 CurrentLen = 0;
                                    Int32 Length = HexToNum(LeftToRight(Rev.Substring(12, 4)));
                                    if (Length > 0)
                                    {
                                        CurrentLen = HexToNum(LeftToRight(Rev.Substring(16)));
                                    }
                                }
                                else if (CheckMID(_MID, _FCS, "DB", Rev))
                                {
                                    Int32 CurrentLen = 0;
                                    Int32 RevDID = HexToNum(LeftToRight(Rev.Substring(12, 8)));
                                    Int32 Length = HexToNum(LeftToRight(Rev.Substring(20, 4)));
                                    if (Length > 0 && RevDID == this.DID)
                                    {
                                        CurrentLen = HexToNum(LeftToRight(Rev.Substring(24)));
                                    }
                                }
                                else return ErrorPackage(Rev);
                            }
                            else
                                return MasterLinkSign;
                        }
                        
                    }
                    result = SetActiveFile(hash.GetXMLPath(ConfigFilePath + "HashDevice.xml", "Data"));
                    if (result != 0) return AccessDataSign;
                    PackageType = "HashData";
                    //根據資料長度和最大封包計算回傳的最大數量
                    if (dString.Length / 2 % MaxPackageLength == 0)
                        MaxPackageNum = System.Convert.ToInt32(dString.Length / 2 / MaxPackageLength);
                    else
                        MaxPackageNum = System.Convert.ToInt32(dString.Length / 2 / MaxPackageLength) + 1;
                    // PackageCount is reset so data offsets restart at 0 in the newly activated
                    // data file.
                    PackageCount = 0;

                    // The data image uses the same chunking, framing and reply handling as the
                    // table; an empty data image sends nothing and still ends in success.
                    while (dString.Length > 0)
                    {
                        FCS++;
                        if (FCS > 255) FCS = 0;
                        _FCS = NumberToHex(FCS).ToUpper();

                        if (dString.Length > MaxPackageLength * 2)
                        {
                            dData = dString.Substring(0, MaxPackageLength * 2);
                            tLen = FillZero(NumberToHex(MaxPackageLength), 4);
                            dString = dString.Substring(MaxPackageLength * 2);
                        }
                        else
                        {
                            dData = dString;
                            tLen = FillZero(NumberToHex(dString.Length / 2), 4);
                            dString = "";
                        }

                        tData = FillZero(NumberToHex(PackageCount * MaxPackageLength), 8);
                        PackageCount++;
                        CurrentPackageNum = PackageCount;
                        tLen = LeftToRight(tLen);
                        tData = LeftToRight(tData);
                        data = _MID + _FCS + "64" + tLen + tData + dData;
                        key = this.MID.ToString() + "_" + FCS.ToString();

                        if (isCancelVoid) return CancelSign;
                        String Rev = SendData();

                        if (isCancelVoid) return CancelSign;
                        if (Rev.Length > 0)
                        {
                            if (CheckMID(_MID, _FCS, "E4", Rev))
                            {
                                Int32 CurrentLen = 0;
                                Int32 Length = HexToNum(LeftToRight(Rev.Substring(12, 4)));
                                if (Length > 0)
                                {
                                    CurrentLen = HexToNum(LeftToRight(Rev.Substring(16)));
                                }
                            }
                            else if (CheckMID(_MID, _FCS, "DB", Rev))
                            {
                                Int32 CurrentLen = 0;
                                Int32 RevDID = HexToNum(LeftToRight(Rev.Substring(12, 8)));
                                Int32 Length = HexToNum(LeftToRight(Rev.Substring(20, 4)));
                                if (Length > 0 && RevDID == this.DID)
                                {
                                    CurrentLen = HexToNum(LeftToRight(Rev.Substring(24)));
                                }
                            }
                            else return ErrorPackage(Rev);
                        }
                        else
                            return MasterLinkSign;

                    }
                }
                else return rtn;
            }
            else return LockSign;
            // Reached only after both files have been activated and uploaded without error or
            // cancellation.
            return SuccessSign;
        }
  
    }

}

/*
 * Builds hex-text request frames for a device reached through SendData, sends them, and turns the
 * replies into out parameters, shared fields, ReturnValues or XML. Each sender follows the same
 * order: LockStatus must read "0" and MID must be nonzero; then the shared FCS counter advances,
 * the frame goes into the shared data field, key is built from the same MID and FCS, and SendData
 * is called. Most replies are checked with CheckMID against the expected reply code and read at
 * fixed character offsets, with multi-byte numbers byte-swapped by LeftToRight. XmlPD and XmlPDSet
 * handle variable layouts. They read them from the Protocol.xml Element list, which gives each
 * field's name, type, size and optional bitmap bit.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Text;
using System.Reflection;

namespace TORVITRO
{
    public partial class API : iAPI        //API : iAPI
    {
        //接收命令+扩展参数
      public int  AdjustDevice(int Dtype, int Id, int channel, ushort OPT)
        {
            // backount receives the 2-byte option bitmap from a 0x94 reply. On every other path it
            // stays 0, and it is never returned to the caller.
            int backount = 0;
            // LockStatus is compared through its text form, so only a value whose ToString() is
            // exactly "0" lets the request go out. Anything else returns LockSign without touching
            // FCS or data.
            if (LockStatus.ToString() == "0")
            {
                // MID is checked before FCS advances, so a call rejected with NoMasterID leaves
                // the sequence number unchanged.
                if (MID == 0) return NoMasterID;
                // FCS is the shared one-byte sequence number placed in every frame. The check
                // below turns 256 back into 0, so after 255 the next frame carries "00" and the
                // field always stays two hex characters.
                FCS++;
                if (FCS > 255)  FCS = 0;
             // NumberToHex writes at least two digits ("X2"), so FCS 5 gives "05" and the fields
             // after it keep their places.
             string hFcs = NumberToHex(FCS).ToUpper(); string hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
            // Dtype and channel take one byte (2 hex characters), Id takes four bytes (8
            // characters) and OPT takes two bytes (4 characters). FillZero pads each hex text out
            // to that width.
            string hDtype = FillZero(NumberToHex(Dtype).ToUpper(), 2);
            string  hId = FillZero(NumberToHex(Id).ToUpper(), 8);
            string  hchannel = FillZero(NumberToHex(channel).ToUpper(), 2);
            // OPT is a ushort, so Convert.ToInt32 cannot overflow and the value always fits the 4
            // hex characters (0 to FFFF).
            string hopt = FillZero(NumberToHex(Convert.ToInt32(OPT)).ToUpper(), 4);
            // The binary literal equals 0x02C0 (704), so hdata is "02C0" before the byte swap
            // below and "C002" after it.
            string hdata = FillZero(NumberToHex(Convert.ToInt32("0000001011000000", 2)).ToUpper(), 4);//控制位
            // MID is left in its written order while these three fields are swapped; for example,
            // Id 0x00000102 goes out as "02010000".
            hopt = LeftToRight(hopt); hdata = LeftToRight(hdata); hId = LeftToRight(hId);//固定低位在前、高位在后
            // Assuming Dtype and channel fit one byte, the frame is 32 hex characters: MID 0-7,
            // FCS 8-9, command 0x14 at 10-11, OPT 12-15, control word 16-19, channel 20-21, Dtype
            // 22-23 and Id 24-31. Channel comes before Dtype here, although the parameter list has
            // them the other way round.
            data = hMid + hFcs + "14" + hopt + hdata + hchannel + hDtype + hId;
                key = MID + "_" + FCS;
                // SendData takes the frame from the data field rather than from a parameter, so
                // data and key must both be set before this call. An empty reply string ends the
                // method with MasterLinkSign.
                string SsendR = SendData();
                if (SsendR.Length > 0)
                {
                    // Any exception while reading the reply, such as a Substring past the end of a
                    // short reply, is passed to ErrorPackage just like an unexpected reply code.
                    try
                    {
                        // The reply code expected for request 0x14 is 0x94, which is the request
                        // code with its top bit set. The methods below use the same pairing:
                        // 0x19/0x99, 0x1A/0x9A, 0x21/0xA1 and 0x24/0xA4.
                        if (CheckMID(hMid, hFcs, "94", SsendR))//正常应答
                        {
                            // The option bitmap is the 2 bytes (4 characters) at index 12,
                            // little-endian.
                            backount = HexToNum(LeftToRight(SsendR.Substring(12, 4)));
                            // Sbind is the bitmap in binary without leading zeros; for example,
                            // backount 0x0005 gives "101". It goes to OPTString together with the
                            // reply text from character 16 on, past the 12-character header and
                            // the 4-character bitmap.
                            string Sbind = Convert.ToString(backount, 2);
                            // Slots 0 to 2 hold MID, the reply code converted by HexStringToByte,
                            // and the bitmap as decimal text. OPTString then receives the whole
                            // array by ref.
                            ReturnValues[0] = MID.ToString();
                            ReturnValues[1] = Convert.ToString(HexStringToByte("94"));
                            ReturnValues[2] = Convert.ToString(backount);
                            OPTString(Sbind, SsendR.Substring(16),"94",ref ReturnValues);

                        }
                        else if (CheckMID(hMid, hFcs, "93", SsendR))//认证应答
                        {

                            // A 0x93 reply also ends in SuccessSign. Slots 0 and 1 are filled as
                            // for 0x94, but slot 2 is set empty and OPTString is not called, so
                            // later slots keep whatever they held before.
                            ReturnValues[0] = MID.ToString();
                            ReturnValues[1] = Convert.ToString(HexStringToByte("93"));
                            ReturnValues[2] = "";

                        }
                        else
                        {
                            // Any reply code other than 0x94 or 0x93 is passed to ErrorPackage,
                            // and its result becomes the return value.
                            return ErrorPackage(SsendR);
                        }

                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }
                   

                }
                else
                {
                    return MasterLinkSign;
                }

            }
            else
            {

                return LockSign;

            }
            // SuccessSign is reached only after a 0x94 or 0x93 reply has been handled.
            return SuccessSign;

        }


        /// <summary>
        /// Decodes one reply frame into an XML file at savePath, using the Protocol.xml command
        /// entry whose Value matches the reply's command byte. Fields are taken from the front of
        /// Values in Element order, each consuming Size bytes (Size*2 hex characters). Decoding
        /// starts at character 0, so the Element list must begin with the header fields for the
        /// later fields to line up.
        /// </summary>
        public void XmlPD(string Values, string savePath)                                    //传入XML字符串，返回参数数组
        {
            XmlDocument docConfig = new XmlDocument();
            // Protocol.xml is reloaded on every call. ConfigFilePath is joined to the file name
            // directly, so it must already end with a directory separator.
            docConfig.Load(ConfigFilePath + @"Protocol.xml");
            // Characters 10-11 of the reply are its command byte, after 8 characters of MID and 2
            // of FCS; a 0x94 reply gives zCMD 148.
            int zCMD = HexToNum(Values.Substring(10, 2));
            XmlNode xmlnodeCMDNode = null;
            XmlNodeList xmlnodeConfigList = null;
            XmlNodeList xmlnodeElementList = null;
            xmlnodeCMDNode = docConfig.SelectSingleNode("Protocol");
            // A missing or childless Protocol root throws here, before savePath is touched.
            if (xmlnodeCMDNode == null || xmlnodeCMDNode.ChildNodes.Count <= 0) throw new Exception("");//配置不完整，或协议文件错误
            XmlDocument xmlDoc = new XmlDocument();
            // An empty Protocol document is written to savePath and loaded back, so that xmlDoc
            // has a root to append to. Any existing file there is overwritten, and if no command
            // entry matches, this empty document is all that remains.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(savePath, System.Text.Encoding.UTF8);
            xmlTextWriter.WriteStartDocument();
            xmlTextWriter.WriteStartElement("Protocol");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndDocument();
            xmlTextWriter.Close();
            xmlDoc.Load(savePath);
            XmlNode xmlroot = xmlDoc.DocumentElement;
            xmlnodeConfigList = xmlnodeCMDNode.ChildNodes;
            string zElementName = "";
            string zElementType = "";
            int zElementOptBit = 0;
            int zElementSize = 0;
            string zAttVal = "";
            // Only the first entry whose Value parses to zCMD is used; the method returns right
            // after saving it.
            for (int j = 0; j < xmlnodeConfigList.Count; j++)
            {
                XmlNode xmlnodeConfig = xmlnodeConfigList[j];
                zAttVal = xmlnodeConfig.Attributes["Value"].Value;
                if (HexToNum(zAttVal) == zCMD)                        //对应命令的协议结构
                {
                    xmlnodeElementList = xmlnodeConfig.SelectNodes("Element");

                    // opt holds the 16-digit binary option bitmap once an element named option has
                    // been decoded. Until then it is empty, so any OptBit element listed before
                    // option is skipped without consuming input.
                    string vo = "";
                    string opt = "";
                    for (int i = 0; i < xmlnodeElementList.Count; i++)
                    {
                        vo = "";
                        // -1 marks an element without an OptBit. Such an element is always written
                        // (unless it is unnamed or FCS) and always consumes its bytes.
                        zElementOptBit = -1;
                        zElementSize = 0;
                        zAttVal = xmlnodeElementList[i].Attributes["Name"].Value;
                        zElementName = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["Type"].Value;
                        zElementType = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["OptBit"].Value;
                        // Every Element must carry an OptBit attribute, even an empty one; an
                        // empty value keeps the -1.
                        if (zAttVal != "") zElementOptBit = Convert.ToInt32(zAttVal);
                        zAttVal = xmlnodeElementList[i].Attributes["Size"].Value;
                        zElementSize = Convert.ToInt32(zAttVal);
                        // Without stripping @ and #, CreateElement below would throw, because
                        // neither character is allowed in an XML name. XmlPDSet strips them the
                        // same way, so names still match in both directions.
                        zElementName = zElementName.Replace("@", "").Replace("#", "");
                        if (zElementType.ToUpper() == "STRING")//字符
                        {
                            try
                            {
                                // Each type branch reads the next Size bytes from the front of
                                // Values. If a step after this Substring throws, the catch leaves
                                // vo as the raw hex just read. If Values is too short, vo stays
                                // empty.
                                vo = Values.Substring(0, zElementSize * 2);
                                vo = ByteToString(HexStringToByteArray(vo));
                            }
                            catch
                            {
                            }
                        }
                        else if (zElementType.ToUpper() == "DATE")//日期
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                vo = FormatDateTime(vo, 1);
                            }
                            catch
                            {
                            }
                        }
                        else if (zElementType.ToUpper() == "TIME")//时间
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                // A TIME field shorter than 6 bytes is widened by FillZero to 12
                                // hex characters before FormatDateTime mode 2 reads it.
                                vo = FillZero(vo, 12);
                                vo = FormatDateTime(vo, 2);
                            }
                            catch
                            {
                            }
                        }
                        else//数值
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                // For example, the bytes "3200" become "0032" after the swap and
                                // decode to 50.
                                int vv = HexToNum(LeftToRight(vo));//解析数据统一需要反转
                                // The element named option (trimmed, any case) sets the bitmap
                                // used by later OptBit elements; for example, value 5 becomes
                                // "0000000000000101".
                                if (zElementName.Trim().ToLower() == "option")
                                {
                                    opt = Convert.ToString(vv, 2); //Conert.ToString(a,2)将a按照2进制输出。输出字符串
                                    opt = FillZero(opt, 16);
                                }
                                // Because of Math.Abs, a negative HexToNum result is written
                                // without its sign.
                                vv = Math.Abs(vv);
                                vo = vv.ToString();
                            }
                            catch
                            {

                            }
                        }
                        //保存到XML文件
                        if (zElementOptBit != -1)//有扩展参数位
                        {
                            // With no option bitmap yet, an OptBit element is neither written nor
                            // consumed.
                            if (opt != "")
                            {
                                string Bit = "";
                                try
                                {
                                    // Bit positions count from the right. With opt
                                    // "0000000000000101" and OptBit 2, the index is 16-3 = 13,
                                    // which holds "1". An OptBit beyond the bitmap length makes
                                    // Substring throw and leaves Bit empty, so the element is
                                    // treated as cleared.
                                    Bit = opt.Substring(opt.Length - (zElementOptBit + 1), 1);
                                }
                                catch
                                {
                                }
                                if (Bit == "1")
                                {
                                    // Elements named FCS, or left nameless after stripping, are
                                    // not written, but they still consume their bytes below.
                                    if (zElementName.Length > 0 && zElementName.ToUpper() != "FCS")
                                    {
                                        XmlElement xmlelemBase = xmlDoc.CreateElement(zElementName);
                                        xmlelemBase.SetAttribute("Data", vo);
                                        xmlroot.AppendChild(xmlelemBase);
                                    }
                                    // Values is consumed only when the bit is set. When the bit is
                                    // clear, the next element reads from the same position.
                                    Values = Values.Substring(zElementSize * 2);
                                }
                            }
                        }
                        else
                        {
                            if (zElementName.Length > 0 && zElementName.ToUpper() != "FCS")
                            {
                                XmlElement xmlelemBase = xmlDoc.CreateElement(zElementName);
                                xmlelemBase.SetAttribute("Data", vo);
                                xmlroot.AppendChild(xmlelemBase);
                            }
                            // Consuming happens outside the try blocks. A reply shorter than the
                            // Element list describes therefore throws ArgumentOutOfRangeException
                            // here and out of XmlPD.
                            Values = Values.Substring(zElementSize * 2);
                        }

                    }//for(matchIndex)                        
                    //create command xml file
                    xmlDoc.Save(savePath);
                    // Returning here means at most one command entry is ever decoded.
                    return;
                }
            }//for configList
        }
        #region  //解析XML给外部程序
        /// <summary>
        /// Does the same decode as the file-writing overload above, but builds the result as text
        /// in XmlString instead of writing it to disk. The field walk, OptBit handling and
        /// consumption of Values are the same. XmlString is set before Protocol.xml is loaded, so a
        /// load failure leaves it empty.
        /// </summary>
        public void XmlPD(string Values, out string XmlString)                                    //传入XML字符串，返回参数数组
        {
            XmlString = "";
            XmlDocument docConfig = new XmlDocument();
            docConfig.Load(ConfigFilePath + @"Protocol.xml");
            // As in the other overload, the command byte sits at characters 10-11, right after MID
            // and FCS.
            int zCMD = HexToNum(Values.Substring(10, 2));
            XmlNode xmlnodeCMDNode = null;
            XmlNodeList xmlnodeConfigList = null;
            XmlNodeList xmlnodeElementList = null;
            xmlnodeCMDNode = docConfig.SelectSingleNode("Protocol");
            if (xmlnodeCMDNode == null || xmlnodeCMDNode.ChildNodes.Count <= 0) throw new Exception("");//配置不完整，或协议文件错误
            XmlString += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            XmlString += "<Protocol>";
            xmlnodeConfigList = xmlnodeCMDNode.ChildNodes;
            string zElementName = "";
            string zElementType = "";
            int zElementOptBit = 0;
            int zElementSize = 0;
            string zAttVal = "";
            for (int j = 0; j < xmlnodeConfigList.Count; j++)
            {
                XmlNode xmlnodeConfig = xmlnodeConfigList[j];
                zAttVal = xmlnodeConfig.Attributes["Value"].Value;
                if (HexToNum(zAttVal) == zCMD)                        //对应命令的协议结构
                {
                    xmlnodeElementList = xmlnodeConfig.SelectNodes("Element");
                    string vo = "";
                    string opt = "";
                    for (int i = 0; i < xmlnodeElementList.Count; i++)
                    {
                        // All per-element values are reset here, so an element without an OptBit
                        // starts again at -1.
                        vo = "";
                        zElementOptBit = -1;
                        zElementSize = 0;
                        zAttVal = xmlnodeElementList[i].Attributes["Name"].Value;
                        zElementName = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["Type"].Value;
                        zElementType = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["OptBit"].Value;
                        if (zAttVal != "") zElementOptBit = Convert.ToInt32(zAttVal);
                        zAttVal = xmlnodeElementList[i].Attributes["Size"].Value;
                        zElementSize = Convert.ToInt32(zAttVal);
                        zElementName = zElementName.Replace("@", "").Replace("#", "");
                        if (zElementType.ToUpper() == "STRING")//字符
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                vo = ByteToString(HexStringToByteArray(vo));
                            }
                            catch
                            {
                            }
                        }
                        else if (zElementType.ToUpper() == "DATE")//日期
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                vo = FormatDateTime(vo, 1);
                            }
                            catch
                            {
                            }
                        }
                        else if (zElementType.ToUpper() == "TIME")//时间
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                vo = FillZero(vo, 12);
                                vo = FormatDateTime(vo, 2);
                            }
                            catch
                            {
                            }
                        }
                        else//数值
                        {
                            try
                            {
                                vo = Values.Substring(0, zElementSize * 2);
                                int vv = HexToNum(LeftToRight(vo));//解析数据统一需要反转
                                if (zElementName.Trim().ToLower() == "option")
                                {
                                    opt = Convert.ToString(vv, 2); //Conert.ToString(a,2)将a按照2进制输出。输出字符串
                                    opt = FillZero(opt, 16);
                                }
                                vv = Math.Abs(vv);
                                vo = vv.ToString();

                            }
                            catch
                            {
                            }
                        }
                        if (zElementOptBit != -1)//有扩展参数位
                        {
                            if (opt != "")
                            {
                                string Bit = "";
                                try
                                {
                                    Bit = opt.Substring(opt.Length - (zElementOptBit + 1), 1);
                                }
                                catch
                                {
                                }
                                if (Bit == "1")
                                {
                                    // Each field becomes a self-closing element whose Data
                                    // attribute holds vo; for example, a Size-2 numeric field with
                                    // bytes "3200" becomes an element with Data="50".
                                    if (zElementName.Length > 0 && zElementName.ToUpper() != "FCS")
                                        XmlString += string.Format("<{0} Data=\"{1}\" />", zElementName, vo);//解析成XML返回
                                    Values = Values.Substring(zElementSize * 2);
                                }
                            }
                        }
                        else
                        {
                            if (zElementName.Length > 0 && zElementName.ToUpper() != "FCS")
                                XmlString += string.Format("<{0} Data=\"{1}\" />", zElementName, vo);//解析成XML返回
                            // As in the file version, a Values string too short for this Size
                            // throws here, outside any try.
                            Values = Values.Substring(zElementSize * 2);
                        }

                    }//for(matchIndex)                        
                    XmlString += "</Protocol>";
                    return;
                }
            }//for configList
        }


        #endregion

        /// <summary>
        /// Does the reverse of XmlPD. It walks the Protocol.xml entry for CMD, looks up a child of
        /// the input's Protocol root named after each Element, encodes that child's Data attribute
        /// by type and Size, and joins the hex. It returns "" when a field whose option bit is set
        /// has no value, and also when no entry matches CMD. Callers treat "" as a parameter error.
        /// </summary>
        public string XmlPDSet(int CMD, string xmlStr)                                    //参数数组返回16进制设置字符串
        {
            string zSetStr = "";
            XmlDocument docConfig = new XmlDocument();
            docConfig.Load(ConfigFilePath + @"Protocol.xml");
            XmlNode xmlnodeCMDNode = null;
            XmlNodeList xmlnodeConfigList = null;
            XmlNodeList xmlnodeElementList = null;
            xmlnodeCMDNode = docConfig.SelectSingleNode("Protocol");
            if (xmlnodeCMDNode == null || xmlnodeCMDNode.ChildNodes.Count <= 0)
            {
                ////配置不完整，或协议文件错误
                throw new Exception("");
            }
            XmlDocument docTmp = new XmlDocument();
            // With XmlResolver null, the loader does not fetch external DTDs or entities that the
            // input refers to.
            docTmp.XmlResolver = null;
            // XmlDocument.Load(string) treats its argument as a file path or URI, so xmlStr names
            // the XML to read rather than holding XML text.
            docTmp.Load(xmlStr);
            XmlNode xmlnodeTmpCMDNode = null, xmlnodeTmp = null;
            XmlNodeList xmlnodeTmpList = null;
            // If the input's root is not Protocol, xmlnodeTmpCMDNode is null, and reading its
            // ChildNodes two lines below throws NullReferenceException.
            xmlnodeTmpCMDNode = docTmp.SelectSingleNode("Protocol");
            xmlnodeConfigList = xmlnodeCMDNode.ChildNodes;
            xmlnodeTmpList = xmlnodeTmpCMDNode.ChildNodes;
            string zElementName = "";
            string zElementType = "";
            int zElementOptBit = 0;
            int zElementSize = 0;
            string zAttVal = "";
            string vo = "";
            // opt is shared across elements: it is set from the option field and then gates every
            // later OptBit element.
            string opt = "";
            int j;
            for (j = 0; j < xmlnodeConfigList.Count; j++)
            {
                XmlNode xmlnodeConfig = xmlnodeConfigList[j];
                zAttVal = xmlnodeConfig.Attributes["Value"].Value;
                if (HexToNum(zAttVal) == CMD)                        //对应命令的协议结构
                {
                    xmlnodeElementList = xmlnodeConfig.SelectNodes("Element");

                    vo = "";
                    opt = "";
                    for (int i = 0; i < xmlnodeElementList.Count; i++)
                    {
                        vo = "";
                        zElementOptBit = 0;
                        zElementSize = 0;
                        zAttVal = xmlnodeElementList[i].Attributes["Name"].Value;
                        zElementName = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["Type"].Value;
                        zElementType = zAttVal;
                        zAttVal = xmlnodeElementList[i].Attributes["OptBit"].Value;
                        // Here the -1 for a missing OptBit is set explicitly in the else, matching
                        // XmlPD's convention.
                        if (zAttVal != "")
                            zElementOptBit = Convert.ToInt32(zAttVal);
                        else
                            zElementOptBit = -1;
                        zAttVal = xmlnodeElementList[i].Attributes["Size"].Value;
                        zElementSize = Convert.ToInt32(zAttVal);

                        zElementName = zElementName.Replace("@", "").Replace("#", "");
                        // FCS and nameless elements never take a value from the input. They fall
                        // to the no-value branch below and, if they have no OptBit, are emitted as
                        // zeros of their Size, so later fields keep their offsets.
                        if (zElementName.Length > 0 && zElementName.ToUpper() != "FCS")
                        {
                            // SelectSingleNode treats the name as an XPath relative to Protocol,
                            // so only a direct child with that name is found. A found node without
                            // a Data attribute throws NullReferenceException, which callers turn
                            // into ParameterSign.
                            xmlnodeTmp = xmlnodeTmpCMDNode.SelectSingleNode(zElementName);
                            if (xmlnodeTmp != null) vo = xmlnodeTmp.Attributes["Data"].Value;
                        }

                        if (vo.Length > 0)
                        {
                            if (zElementType.ToUpper() == "STRING")
                            {
                                try
                                {
                                    // Text is converted to bytes by StringToByte and then to hex,
                                    // and FillZero widens the result to Size*2 characters.
                                    vo = ByteArrayToHexString(StringToByte(vo));
                                    vo = FillZero(vo, zElementSize * 2);
                                }
                                catch
                                {
                                }
                            }
                            else if (zElementType.ToUpper() == "DATE")
                            {
                                try
                                {
                                    // A date-only value gets " 0:0:0" appended so that
                                    // Convert.ToDateTime, which uses the current culture, parses
                                    // it as midnight. It is then encoded with FormatDateTime mode
                                    // 1, the same mode XmlPD uses to decode DATE.
                                    vo = FormatDateTime(Convert.ToDateTime(vo + " 0:0:0"), 1);
                                }
                                catch
                                {
                                }
                            }
                            else if (zElementType.ToUpper() == "TIME")
                            {
                                try
                                {
                                    // A TIME value such as "8:30:00" is parsed after a fixed date
                                    // prefix and encoded with FormatDateTime mode 2, which XmlPD
                                    // also uses for TIME.
                                    vo = FormatDateTime(Convert.ToDateTime("2008-1-1 " + vo), 2);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The option value is given in decimal; "5" yields the bitmap
                                    // "0000000000000101", which the OptBit checks of later
                                    // elements read.
                                    if (zElementName.Trim().ToLower() == "option")
                                    {
                                        opt = Convert.ToString(Convert.ToInt32(vo), 2); //Conert.ToString(a,2)将a按照2进制输出。输出字符串
                                        opt = FillZero(opt, 16);
                                    }
                                    // Numbers go out little-endian in Size bytes: "50" with Size 2
                                    // gives 0x32, then "0032", then "3200".
                                    vo = LeftToRight(FillZero(NumberToHex(Convert.ToInt32(vo)), zElementSize * 2));
                                }
                                catch
                                {
                                }
                            }
                            // An OptBit element is emitted only when opt exists and its bit is
                            // set. With the bit clear, a supplied value is dropped.
                            if (zElementOptBit != -1)//有扩展参数位
                            {
                                if (opt != "")
                                {
                                    string Bit = "";
                                    try
                                    {
                                        Bit = opt.Substring(opt.Length - (zElementOptBit + 1), 1);
                                    }
                                    catch
                                    {
                                    }
                                    if (Bit == "1")
                                    {
                                        // An OptBit field whose bit is set but whose encoding came
                                        // out empty abandons the whole build with "".
                                        if (vo.Length > 0) zSetStr += vo; else return "";
                                    }
                                }
                            }
                            else
                            {
                                zSetStr += vo;
                            }
                        }
                        else
                        {
                            // With no value supplied, a field without an OptBit is filled with
                            // zeros of its Size, encoded from this "0". An OptBit field whose bit
                            // is set aborts the build instead.
                            vo = "0";
                            if (zElementOptBit != -1)//有扩展参数位
                            {
                                if (opt != "")
                                {
                                    string Bit = "";
                                    try
                                    {
                                        Bit = opt.Substring(opt.Length - (zElementOptBit + 1), 1);
                                    }
                                    catch
                                    {
                                    }
                                    // A missing value for a field that the bitmap marks as present
                                    // makes the whole result empty.
                                    if (Bit == "1") return "";
                                }
                            }
                            else
                            {
                                // For example, Size 4 adds "00000000".
                                zSetStr += LeftToRight(FillZero(NumberToHex(Convert.ToInt32(vo)), zElementSize * 2));
                            }
                        }
                    }
                    // Only the first entry matching CMD is processed.
                    break;
                }
            }

            // If no entry matched, zSetStr is still "" here, which callers report as
            // ParameterSign.
            return zSetStr;
        }
        

        //名称：PDRead
        //功能：协议
        //opt :接收命令 Cmd : 控制 savepath 路径
        //int：处理过程失败 FCS 00-ff。

        public int PDRead(ushort Opt, ushort Cmd, string savePath)
        {
            // Sends read command 0x11, 0x12 or 0x13 with the 2-byte Opt selector, and decodes the
            // reply into savePath through the file-writing XmlPD. Each return code comes from the
            // first check that fails: lock, MID, command, cancel, empty reply, decode.
            if (LockStatus.ToString() == "0")
            {
                String happen;
                if (MID == 0) return NoMasterID;
                // InitData runs only after the lock and MID checks pass, and before FCS advances.
                InitData();            
                FCS++;
                if (FCS > 255) FCS = 0;
                //实际协议中指令在前，FCS在后，这里注意，XML中对应
                string hFcs = NumberToHex(FCS).ToUpper(); string hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                // For example, Opt 0x0011 gives "0011", swapped to "1100". With MID 1 and FCS 5, a
                // 0x11 read sends "00000001" + "05" + "11" + "1100", 16 hex characters.
                string hopt = FillZero(NumberToHex(Convert.ToInt32(Opt)).ToUpper(), 4);
                data = "";
                hopt = LeftToRight(hopt);
                // Any Cmd other than 0x11, 0x12 or 0x13 returns CommandSign, and FCS has already
                // advanced by then.
                if(Cmd== 0x11)
                data = hMid + hFcs + "11" + hopt;
                else if (Cmd== 0x12)
                data = hMid + hFcs + "12" + hopt;
                else if (Cmd== 0x13) 
                data = hMid + hFcs + "13" + hopt;
                else return CommandSign;
                ////////////////////封装包
                key = MID + "_" + FCS;
                // isCancelVoid is checked both before and after SendData, so a cancel raised
                // during the exchange discards the reply and returns CancelSign.
                if (isCancelVoid) return CancelSign;
                if (data.Length <= 0) return CommandSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                // The reply is not checked with CheckMID here. XmlPD picks its layout from the
                // command byte found in the reply itself.
                if (SsendR.Length > 0)
                {
                    try
                    {
                        XmlPD(SsendR, savePath);
                    }

                    catch(Exception e1) {

                       // On a decode failure, the exception text is written to a file beside the
                       // assembly, named from the assembly path up to its last dot plus
                       // "dllrunerror.txt"; for example, ...\API.dll becomes
                       // ...\APIdllrunerror.txt. Each failure overwrites the previous text.
                       happen = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();

                        happen = happen.Substring(0,happen.LastIndexOf("."))+ "dllrunerror.txt";
                       
                        File.WriteAllText(happen, e1.ToString());
                        // XmlConfigSign covers any decode exception, whether it comes from
                        // Protocol.xml or from a reply too short for its layout.
                        return XmlConfigSign;
                    }
              

                }
                else
                {
                    return MasterLinkSign;
                }

            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }


        #region  //给外部程序返回XML
        /// <summary>
        /// Performs the same exchange as PDRead, but the decoded fields come back as XML text in
        /// XmlString. XmlString is "" on every return that happens before SendData.
        /// </summary>
        public int PDReadXml(ushort Opt, ushort Cmd, out string XmlString)
        {
            XmlString = "";
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                //实际协议中指令在前，FCS在后，这里注意，XML中对应
                string hFcs = NumberToHex(FCS).ToUpper(); string hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                string hopt = FillZero(NumberToHex(Convert.ToInt32(Opt)).ToUpper(), 4);
                data = "";
                hopt = LeftToRight(hopt);
                // The command handling matches PDRead: only 0x11, 0x12 and 0x13 are framed, and
                // FCS has advanced even when CommandSign is returned.
                if(Cmd== 0x11)
                data = hMid + hFcs + "11" + hopt;
                else if (Cmd== 0x12)
                data = hMid + hFcs + "12" + hopt;
                else if (Cmd== 0x13) 
                data = hMid + hFcs + "13" + hopt;
                else return CommandSign;
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                if (data.Length <= 0) return CommandSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        XmlPD(SsendR, out XmlString);
                    }
                    catch(Exception e1) {
                        // The error file is named as in PDRead. XmlString keeps whatever XmlPD had
                        // appended before it threw, because the out parameter is passed straight
                        // through to it.
                        string happen = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                        happen = happen.Substring(0,happen.LastIndexOf("."))+ "dllrunerror.txt";

                        File.WriteAllText(happen, e1.ToString());
                        return XmlConfigSign;
                    }

                }
                else
                {
                    return MasterLinkSign;
                }

            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }
        #endregion

        ////<远程 ActiveX 协议读记录数 opt="0x0011" CMD="0x17"/>
        public int PDReadRecordNum(out int RecordP, out int RecordI)
        {
            // Both outs are zeroed first, so every failure path returns zeros.
            RecordP = 0; RecordI = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                // The frame is only MID, FCS and command 0x19: 12 hex characters with no payload.
                data = hMid + hFcs + "19";
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "99", SsendR))
                        {
                            // The 0x99 reply holds two 4-byte little-endian counts at characters
                            // 12-19 and 20-27; for example, "0A000000" reads as 10.
                            RecordP = HexToNum(LeftToRight(SsendR.Substring(12, 8)));
                            RecordI = HexToNum(LeftToRight(SsendR.Substring(20, 8)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //<*远程ActiveX 协议读记录数 opt="0x0011" CMD="0x17" tcl="1" />
        public int TclPDReadRecordNum()
        {
            // Performs the same exchange as PDReadRecordNum, but stores the counts in the shared
            // RecordPour and RecordInfo fields instead of out parameters.
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                // These fields are cleared only after the lock and MID checks pass, so a LockSign
                // or NoMasterID return leaves their earlier values in place.
                RecordPour = 0; RecordInfo = 0;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                data = hMid + hFcs + "19";
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "99", SsendR))
                        {
                            RecordPour = HexToNum(LeftToRight(SsendR.Substring(12, 8)));
                            RecordInfo = HexToNum(LeftToRight(SsendR.Substring(20, 8)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //名称：PDClearRecordBatch
        //功能：<远程ActiveX 协议批量删除记录 opt="0x0011" CMD="0x18"/>
        public int PDClearRecordBatch(uint NumPour, uint NumInfo, out int RecordP, out int RecordI)
        {
            // Both outs start at 0, so every failure path leaves zeros.
            RecordP = 0; RecordI = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                // Convert.ToInt32 on a uint above int.MaxValue throws OverflowException, and this
                // method does not catch it.
                string hNumPour = FillZero(NumberToHex(Convert.ToInt32(NumPour)).ToUpper(), 8);
                string hNumInfo = FillZero(NumberToHex(Convert.ToInt32(NumInfo)).ToUpper(), 8);
                hNumPour = LeftToRight(hNumPour); hNumInfo = LeftToRight(hNumInfo);
                // Command 0x1A sends both counts as 4-byte little-endian fields after the header;
                // for example, NumPour 3 becomes "03000000", giving a 28-character frame.
                data = hMid + hFcs + "1A" + hNumPour + hNumInfo;
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "9A", SsendR))
                        {
                            // The 0x9A reply carries two counts at the same offsets as the 0x99
                            // reply, and they are returned in RecordP and RecordI.
                            RecordP = HexToNum(LeftToRight(SsendR.Substring(12, 8)));
                            RecordI = HexToNum(LeftToRight(SsendR.Substring(20, 8)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //名称：TclPDClearRecordBatch
        //功能：<远程ActiveX 协议批量删除记录 opt="0x0011" CMD="0x18" tcl="1" />
        public int TclPDClearRecordBatch(uint NumPour, uint NumInfo)
        {
            // Sends the same request as PDClearRecordBatch. The reply counts go into RecordPour
            // and RecordInfo, which are cleared once the lock and MID checks pass.
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                RecordPour = 0; RecordInfo = 0;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                // The same OverflowException applies here for counts above int.MaxValue.
                string hNumPour = FillZero(NumberToHex(Convert.ToInt32(NumPour)).ToUpper(), 8);
                string hNumInfo = FillZero(NumberToHex(Convert.ToInt32(NumInfo)).ToUpper(), 8);
                hNumPour = LeftToRight(hNumPour); hNumInfo = LeftToRight(hNumInfo);
                data = hMid + hFcs + "1A" + hNumPour + hNumInfo;
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "9A", SsendR))
                        {
                            RecordPour = HexToNum(LeftToRight(SsendR.Substring(12, 8)));
                            RecordInfo = HexToNum(LeftToRight(SsendR.Substring(20, 8)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //名称：PDEnableCredit
        //功能：<远程ActiveX 协议使用记次 opt="0x0001" CMD="0x21" XML="/Request/Body/Setup"> <Setup CType="1" CValue="50" /></远程ActiveX 协议使用记次>
        public int PDEnableCredit(string xmlStr, out int CreditNum, out int CreditMax)
        {
            // Both outs start at 0, so every failure path leaves zeros.
            CreditNum = 0; CreditMax = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                string setData = "";
                try
                {
                    // The payload comes from XmlPDSet, using the Protocol.xml entry whose Value
                    // parses to 0x21. Any exception there, such as an unreadable xmlStr path or a
                    // malformed Data value node, becomes ParameterSign.
                    setData = XmlPDSet(HexToNum("21"), xmlStr);
                }
                catch
                {
                    return ParameterSign;
                }
                // An empty build, caused by a missing value for a set option bit or by no matching
                // entry, also returns ParameterSign, after FCS has already advanced.
                if (setData.Length <= 0) return ParameterSign;
                // The first 10 characters of the built string fill the MID and FCS positions. They
                // are replaced with this call's hMid and hFcs, so the frame carries the sequence
                // number that key and CheckMID use.
                data = hMid + hFcs + setData.Substring(10);
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "A1", SsendR))
                        {
                            // The 0xA1 reply holds two 2-byte little-endian values at characters
                            // 12-15 and 16-19; for example, "3200" reads as 50.
                            CreditNum = HexToNum(LeftToRight(SsendR.Substring(12, 4)));
                            CreditMax = HexToNum(LeftToRight(SsendR.Substring(16, 4)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //名称：TclPDEnableCredit
        //功能：<远程ActiveX 协议使用记次 opt="0x0001" CMD="0x21" XML="/Request/Body/Setup" tcl="1"> <Setup CType="1" CValue="50" /> </远程ActiveX 协议使用记次>
        public int TclPDEnableCredit(string xmlStr)
        {
            // Works like PDEnableCredit, but the two reply values go into CreditNumber and
            // CreditMaxNumber, which are cleared once the lock and MID checks pass.
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                CreditNumber = 0; CreditMaxNumber = 0;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                string setData = "";
                try
                {
                    setData = XmlPDSet(HexToNum("21"), xmlStr);
                }
                catch
                {
                    return ParameterSign;
                }
                if (setData.Length <= 0) return ParameterSign;
                // As in PDEnableCredit, the built string's first 10 characters are replaced by
                // this call's MID and FCS.
                data = hMid + hFcs + setData.Substring(10);
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "A1", SsendR))
                        {
                            CreditNumber = HexToNum(LeftToRight(SsendR.Substring(12, 4)));
                            CreditMaxNumber = HexToNum(LeftToRight(SsendR.Substring(16, 4)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }
        
        //名称：PDReadRaw
        //功能：<远程ActiveX 协议发送自定义 opt="0x0001" CMD="0x14" XML="/Request/Body/Setup"> <Setup SendPkg="a683ff0114010011020000006a000000" /></远程ActiveX 协议发送自定义>
        public int PDReadRaw(string xmlStr, string savePath)
        {
            // Sends a command 0x14 frame built by XmlPDSet from the file that xmlStr names.
            // Whatever reply comes back is decoded into savePath by XmlPD, whose layout is chosen
            // by the reply's own command byte.
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                string setData = "";
                try
                {
                    setData = XmlPDSet(HexToNum("14"), xmlStr);
                }
                catch
                {
                    return ParameterSign;
                }
                if (setData.Length <= 0) return ParameterSign;
                // The first 10 built characters are replaced by this call's MID and FCS, as in
                // PDEnableCredit.
                data = hMid + hFcs + setData.Substring(10);
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        // Unlike PDRead, a decode failure here goes through ErrorPackage and
                        // writes no error file.
                        XmlPD(SsendR, savePath);
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }
        //名称：PDReadCreditNumber
        //功能：<远程ActiveX 协议读剩余时间 opt="0x0011" CMD="0x24"/>
        //CreditNum 剩余时间 ：minutes
        public int PDReadCreditNumber(out int CreditNum, out int CreditMax)
        {
            // Both outs start at 0, so every failure path leaves zeros.
            CreditNum = 0; CreditMax = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                // Command 0x24 carries no payload, so the frame is 12 hex characters.
                data = hMid + hFcs + "24";
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "A4", SsendR))
                        {
                            // The 0xA4 reply holds two 2-byte little-endian values at the same
                            // offsets as the 0xA1 reply.
                            CreditNum = HexToNum(LeftToRight(SsendR.Substring(12, 4)));
                            CreditMax = HexToNum(LeftToRight(SsendR.Substring(16, 4)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }

                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }

        //名称：PDReadCreditNumber   tlv
        //功能：<*远程ActiveX 协议读剩余时间 opt="0x0011" CMD="0x24" tcl="1" />
        public int PDReadCreditNumber()
        {
            // CreditNumber and CreditMaxNumber are cleared before the lock check. Unlike
            // TclPDEnableCredit, even a LockSign or NoMasterID return therefore leaves them at 0.
            CreditNumber = 0; CreditMaxNumber = 0;
            if (LockStatus.ToString() == "0")
            {
                if (MID == 0) return NoMasterID;
                InitData();
                FCS++;
                if (FCS > 255) FCS = 0;
                string hFcs = NumberToHex(FCS).ToUpper(), hMid = FillZero(NumberToHex(MID).ToUpper(), 8);
                data = hMid + hFcs + "24";
                key = MID + "_" + FCS;
                if (isCancelVoid) return CancelSign;
                string SsendR = SendData();
                if (isCancelVoid) return CancelSign;
                if (SsendR.Length > 0)
                {
                    try
                    {
                        if (CheckMID(hMid, hFcs, "A4", SsendR))
                        {
                            // Values are read exactly as in the out-parameter overload, but stored
                            // in the shared fields.
                            CreditNumber = HexToNum(LeftToRight(SsendR.Substring(12, 4)));
                            CreditMaxNumber = HexToNum(LeftToRight(SsendR.Substring(16, 4)));
                        }
                        else
                        {
                            return ErrorPackage(SsendR);
                        }
                    }
                    catch
                    {
                        return ErrorPackage(SsendR);
                    }
                }
                else
                {
                    return MasterLinkSign;
                }
            }
            else
            {
                return LockSign;
            }
            return SuccessSign;
        }
    }
}

/*
 * Builds and reads back a chained hash image held in two byte arrays. The table is a run of
 * two-byte, low-byte-first slots indexed by a 12-bit hash. The data area is a run of fixed-size
 * blocks, and the first two bytes of each block link to the next block in its chain. ToHashDevice
 * and ToHashProduct load sizes through Init, query rows, serialize each row with HashAddNodes and
 * HashAddNodeOne, and insert it with HashAdd, which uses HashSeek and HashDelete.
 * ToDatabase_Device and ToDatabase_Product scan the blocks and write the decoded fields to an XML
 * file. The size fields are shared state, so Init must run for a mode before its arrays are built.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using TORVITRO;
namespace TORVITRO
{
    /// <summary>
    /// 散列表相关函数
    /// </summary>
    public class Hash
    {
        /// <summary>
        /// Width of one table slot and of the link at the start of every data block; HashSeek,
        /// HashAdd and HashDelete read both as two bytes, low byte first.
        /// </summary>
        private const int HASH_TYPE_SIZE = sizeof(UInt16);
        /// <summary>
        /// Device hashes are masked to 12 bits, 0 to 4095, so the table must hold at least 4096
        /// two-byte slots (8192 bytes, Table BlockTotal times BlockSize), or slot reads run past
        /// the array.
        /// </summary>
        private const UInt16 HASHD_MASK = 0x0FFF;  /* 需要按这个长度设计数据表 */
        /// <summary>
        /// Same 12-bit range for product hashes, applied by HashCalcProduct.
        /// </summary>
        private const UInt16 HASHP_MASK = 0x0FFF;
        /// <summary>
        /// Largest Size a single field may have; HashAddNodeOne rejects bigger fields and sizes its
        /// scratch buffer to this.
        /// </summary>
        private const int HASH_DATA_MAXSIZE = 32;  /* 数据最大值（建议建立散列表时使用） */
        /// <summary>
        /// Slot or link value of an unused entry; filling an array with 0xFF bytes makes every slot
        /// and every block link read as this value.
        /// </summary>
        private const UInt16 HASH_FREE = 0xFFFF;    /* 空闲节点 */
        /// <summary>
        /// Link value of the last block in a chain; a field whose Source is Next writes it into
        /// each new record.
        /// </summary>
        private const UInt16 HASH_END = 0xFFFE;     /* 无子节点 */
        /// <summary>
        /// Link value of a block that continues the record before it; HashDelete frees such blocks
        /// along with the record, and a field whose Source is Extern writes it.
        /// </summary>
        private const UInt16 HASH_EXTERN = 0xFFFD;  /* 扩展节点 */

        private const byte HASH_FREE_BYTE = 0xFF;    /* 空闲节点 */
        /// <summary>
        /// Fill value for staging buffers, so fields that get no value are stored as zero bytes.
        /// </summary>
        private const byte HASH_EMPTY_BYTE = 0x00;    /* 清零字节 */

        /// <summary>
        /// Supplies the database connection kind, the sign values the builders return, and the hex
        /// helpers used when decoding data back to XML.
        /// </summary>
        private API api = new API();

        /* 查询散列表返回值定义 */
        private const UInt16 HASH_ERR_OK = 0x0000;
        /// <summary>
        /// Result codes are distinct bits; HashSeek, HashAdd and HashDelete return them as int, and
        /// the public methods return HASH_ERR_PARA or HASH_ERR_FILE directly for early failures.
        /// </summary>
        private const UInt16 HASH_ERR_ID = 0x0001;
        /// <summary>
        /// HashSeek's result when the slot for the hash is free.
        /// </summary>
        private const UInt16 HASH_ERR_BLANK_TAB = 0x0002;
        private const UInt16 HASH_ERR_FULL_DATA = 0x0004;
        /// <summary>
        /// HashSeek's result when a link in the chain reads free before the key is found.
        /// </summary>
        private const UInt16 HASH_ERR_BLANK_DATA = 0x0008;
        private const UInt16 HASH_ERR_EXIST_DATA = 0x0010;
        /// <summary>
        /// HashSeek's result when the key is not found, with the chain's last block as position, or
        /// after BlockMax steps.
        /// </summary>
        private const UInt16 HASH_ERR_END_DATA = 0x0020;
        private const UInt16 HASH_ERR_HALF_DATA = 0x0040;
        private const UInt16 HASH_ERR_PARA = 0x0080;
        private const UInt16 HASH_ERR_FILE = 0x0100;

        private UInt16 HASH_TYPE;

        /// <summary>
        /// Device sizes set by Init in device mode: table block count and size and their product in
        /// bytes, then data block count and size, their byte total, the most blocks one record may
        /// take, and that limit in bytes.
        /// </summary>
        private int DeviceTabMax;
        private int DeviceTabPer;
        private int DeviceTabBufSize;

        private int DeviceDataMax;
        private int DeviceDataPer;
        private int DeviceDataBufSize;
        private int DeviceBlockMaxNum;
        private int DevicePerMaxSize;

        /// <summary>
        /// Product counterparts of the device sizes, set by Init in product mode.
        /// </summary>
        private int ProductTabMax;
        private int ProductTabPer;
        private int ProductTabBufSize;

        private int ProductDataMax;
        private int ProductDataPer;
        private int ProductDataBufSize;
        private int ProductBlockMaxNum;
        private int ProductPerMaxSize;

        /// <summary>
        /// Does nothing; all size fields stay zero until Init runs through one of the public entry
        /// points.
        /// </summary>
        public Hash()
        {

        }

        /// <summary>
        /// Takes bits 24 to 28 of the id as the device type: 0x25000123 shifts to 0x25, and 0x25
        /// &amp; 0x1F gives 5. ToHashDevice uses the type to pick the record layout.
        /// </summary>
        private int DeviceIdGetType(int Id)
        {
            return ((Id >> (3 * 8)) & 0x1F);
        }

        /// <summary>
        /// Adds the high and low 16-bit halves of the id and keeps the low 12 bits: for 0x01020304,
        /// 0x0102 + 0x0304 = 0x0406, which stays 1030. The sum wraps at 16 bits before masking, so
        /// 0xFFFF + 0x0001 gives slot 0.
        /// </summary>
        private UInt16 HashCalcDevice(int Id)
        {
            // Masking after the shift removes the sign bits an arithmetic shift brings in for
            // negative ids.
            UInt16 Hash = (UInt16)((Int64)(Id >> (2 * 8)) & 0xFFFF);
            Hash += (UInt16)(Id & 0xFFFF);
            Hash &= (UInt16)HASHD_MASK;
            return Hash;
        }

        /// <summary>
        /// Product hash is the low 12 bits of the code, so 0x1234 maps to slot 0x234 and codes 4096
        /// apart share one chain.
        /// </summary>
        private UInt16 HashCalcProduct(UInt16 Pdn)
        {
            UInt16 Hash = Pdn;
            Hash &= (UInt16)HASHP_MASK;
            return Hash;
        }

        /// <summary>
        /// 参数文件初始化 
        /// </summary>
        /// <param name="mode">device|product</param>
        /// <param name="configFile">二进制格式所需xml路径</param>
        private void Init(string mode, string configFile)
        {
            string Value;
            XmlDocument xmldoc = null;
            xmldoc = new XmlDocument();
            // Any failure inside is replaced by one "Load Configuration file Error!" exception,
            // whether it is a missing Hash, Table or Data element, an element without child nodes,
            // a missing attribute or a non-numeric value.
            try
            {
                // Mode is compared case-insensitively; any mode other than device or product
                // leaves every size field as it was and returns without error.
                if (mode.ToLower() == "device")
                {
                    xmldoc.Load(configFile);
                    XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                    // The root must be a Hash element with at least one child node.
                    if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                        throw new Exception("");

                    XmlNode curNode = tmpNode.SelectSingleNode("Table");
                    // Table must also have child nodes, although only its attributes are read.
                    if (curNode == null || curNode.ChildNodes.Count < 1)
                        throw new Exception("");
                    Value = curNode.Attributes["BlockTotal"].Value;
                    DeviceTabMax = Convert.ToInt32(Value);
                    Value = curNode.Attributes["BlockSize"].Value;
                    DeviceTabPer = Convert.ToInt32(Value);
                    // Table bytes are BlockTotal slots of BlockSize bytes, for example 4096 x 2 =
                    // 8192.
                    DeviceTabBufSize = DeviceTabMax * DeviceTabPer;

                    curNode = tmpNode.SelectSingleNode("Data");
                    if (curNode == null || curNode.ChildNodes.Count < 1)
                        throw new Exception("");
                    Value = curNode.Attributes["BlockTotal"].Value;
                    DeviceDataMax = Convert.ToInt32(Value);
                    Value = curNode.Attributes["BlockSize"].Value;
                    DeviceDataPer = Convert.ToInt32(Value);
                    // Data bytes are BlockTotal blocks of BlockSize bytes each.
                    DeviceDataBufSize = DeviceDataMax * DeviceDataPer;
                    Value = curNode.Attributes["BlockMax"].Value;
                    DeviceBlockMaxNum = Convert.ToInt32(Value);
                    // Most bytes one record can span; ToHashDevice sizes its staging buffer with
                    // it, for example 32-byte blocks with BlockMax 4 give 128.
                    DevicePerMaxSize = DeviceDataPer * DeviceBlockMaxNum;
                }
                else if (mode.ToLower() == "product")
                {
                    // Same reading as the device branch, stored into the product fields.
                    xmldoc.Load(configFile);
                    XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                    if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                        throw new Exception("");

                    XmlNode curNode = tmpNode.SelectSingleNode("Table");
                    if (curNode == null || curNode.ChildNodes.Count < 1)
                        throw new Exception("");
                    Value = curNode.Attributes["BlockTotal"].Value;
                    ProductTabMax = Convert.ToInt32(Value);
                    Value = curNode.Attributes["BlockSize"].Value;
                    ProductTabPer = Convert.ToInt32(Value);
                    ProductTabBufSize = ProductTabMax * ProductTabPer;

                    curNode = tmpNode.SelectSingleNode("Data");
                    if (curNode == null || curNode.ChildNodes.Count < 1)
                        throw new Exception("");
                    Value = curNode.Attributes["BlockTotal"].Value;
                    ProductDataMax = Convert.ToInt32(Value);
                    Value = curNode.Attributes["BlockSize"].Value;
                    ProductDataPer = Convert.ToInt32(Value);
                    ProductDataBufSize = ProductDataMax * ProductDataPer;
                    Value = curNode.Attributes["BlockMax"].Value;
                    ProductBlockMaxNum = Convert.ToInt32(Value);
                    ProductPerMaxSize = ProductDataPer * ProductBlockMaxNum;
                }
            }
            catch
            {
                throw new Exception("Load Configuration file Error!");
            }
        }

        /// <summary>
        /// 获取二进制格式所需xml路径 
        /// </summary>
        /// <param name="mode">device|product</param>
        public string GetXMLPath(string filepath, string mode)
        {
            string result = "";
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(filepath);
            XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
            if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                throw new Exception("");
            // Matches the element named by mode exactly, because XML names are case-sensitive,
            // unlike Init's mode test. A missing element leaves curNode null, and reading its
            // attribute then throws NullReferenceException.
            XmlNode curNode = tmpNode.SelectSingleNode(mode);
            result = curNode.Attributes["File"].Value;
            return result;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private int HashAddNodeOne(DataRowView Query, XmlNode ChildNode, ref byte[] p
            , int startIndex, int Length)
        {
            // Zeroed scratch buffer, so any byte a conversion leaves unset is written as zero;
            // only the first Size bytes are copied out.
            byte[] ptmp = new byte[HASH_DATA_MAXSIZE];
            for (int i = 0; i < HASH_DATA_MAXSIZE; i++)
            {
                ptmp[i] = HASH_EMPTY_BYTE;
            }

            // Any exception makes the method return -1, for example a missing Source, Type, Addr,
            // Size or Fraction attribute, a non-numeric number, or a copy past the end of p.
            try
            {
                string Source = ChildNode.Attributes["Source"].Value;
                string Type = ChildNode.Attributes["Type"].Value;
                string Value = ChildNode.Attributes["Addr"].Value;
                int Addr = Convert.ToInt32(Value);
                Value = ChildNode.Attributes["Size"].Value;
                int Size = Convert.ToInt32(Value);
                Value = ChildNode.Attributes["Fraction"].Value;
                int Fraction = Convert.ToInt32(Value);

                // Returns -2 when the field does not fit in the bytes left for the record or
                // exceeds the 32-byte cap; HashAddNodes stops at the first non-positive result.
                if (Size > Length || Size > HASH_DATA_MAXSIZE)
                    return -2;

                // Source picks where the value text comes from: "@name" reads a row column and
                // "#text" is a literal. Next and Extern give the link markers, and anything else
                // leaves the value empty so the field is stored as zeros.
                if (Source.Length > 0)
                {
                    if (Source.Substring(0, 1) == "@")
                    {
                        Source = Source.Substring(1);
                        // A missing or empty column gives an empty value, so the field stays
                        // zeroed.
                        if (Query[Source] == null || Query[Source].ToString() == "")
                        {
                            Value = "";
                        }
                        else
                        {
                            Value = Query[Source].ToString();
                            // With Addr above zero, the column is read as a hex string, and Size
                            // bytes from byte Addr are assembled low byte first. For "0A0B0C0D"
                            // with Addr 1 and Size 2, characters 2 to 5 give 0x0B and 0x0C, so V =
                            // 11 + (12 << 8) = 3083. A range past the end of the string empties
                            // the value. With Addr 0, the column text is used as it stands.
                            if (Addr > 0)
                            {
                                Addr = Addr * 2;
                                if (Addr + Size * 2 > Value.Length)
                                    Value = "";
                                else
                                {
                                    Int64 V = 0;
                                    for (int i = 0; i < Size; i++)
                                    {
                                        string strH = "";
                                        strH += Value[Addr + i * 2];
                                        strH += Value[Addr + i * 2 + 1];
                                        int h = 0;
                                        try
                                        {
                                            h = Convert.ToInt32(strH, 16);
                                        }
                                        catch { }
                                        V += (h << (i * 8));
                                    }
                                    Value = V.ToString();
                                }

                            }
                        }
                    }
                    else if (Source.Substring(0, 1) == "#")
                    {
                        Source = Source.Substring(1);
                        Value = Source;
                    }
                    else if (Source == "Next")
                    {
                        // The marker is passed on as text, 65534 here, so it reaches the bytes
                        // only through a numeric Type; with a two-byte integer field it is stored
                        // as FE FF and reads back as 0xFFFE.
                        Value = HASH_END.ToString();
                    }
                    else if (Source == "Extern")
                    {
                        // Likewise 65533 as text, stored as FD FF in a two-byte integer field.
                        Value = HASH_EXTERN.ToString();
                    }
                    else if (Source == "Null")
                    {
                        Value = "";
                    }
                    else
                    {//默认
                        Value = "";
                    }
                    // With an empty value no branch runs and the field is written as Size zero
                    // bytes; a Type that matches none of the names below does the same.
                    if (Value.Length > 0)
                    {
                        if (Type == "NULL")
                        {
                        }
                        else if (Type == "BOOL")
                        {
                            int V = 0;
                            try
                            {
                                bool b;
                                // Accepts true or false text first, then any integer, and text
                                // that parses as neither gives 0. Only the low bit lands in the
                                // first byte, so 3 stores 1 and 2 stores 0.
                                if (Boolean.TryParse(Value, out b))
                                    V = b ? 1 : 0;
                                else
                                    V = Convert.ToInt32(Value);
                            }
                            catch { }
                            ptmp[0] = (byte)(V & 0x01);
                        }
                        else if (Type == "FLOAT")
                        {
                            // Text that is not a number throws here, and the whole field returns
                            // -1.
                            Double d = Convert.ToDouble(Value);
                            // Fraction moves the decimal point before rounding: 1.25 with Fraction
                            // 1 becomes 12.5, and Math.Round's default to-even rounding gives 12.
                            // Fraction -1 turns 150 into 15.
                            if (Fraction >= 0)
                            {
                                while (Fraction-- > 0)
                                {
                                    d *= 10;
                                }
                            }
                            else
                            {
                                while (Fraction++ < 0)
                                {
                                    d = d / 10;
                                }
                            }
                            // The scaled value is rounded to a 32-bit int before the bytes are taken.
                            // The eight bytes stored for DOUBLE therefore hold that int
                            // sign-extended, not an IEEE double.
                            Int64 V = (int)Math.Round(d);
                            // Four bytes are filled low first; a Size below 4 keeps only the low
                            // Size bytes, and a larger Size pads with zeros.
                            for (int i = 0; i < 4; i++)
                            {
                                ptmp[i] = (byte)(V & 0xFF);
                                V >>= 8;
                            }
                        }
                        else if (Type == "DOUBLE")
                        {
                            // Same scaling and rounding as FLOAT, then eight bytes low first.
                            Double d = Convert.ToDouble(Value);
                            if (Fraction >= 0)
                            {
                                while (Fraction-- > 0)
                                {
                                    d *= 10;
                                }
                            }
                            else
                            {
                                while (Fraction++ < 0)
                                {
                                    d = d / 10;
                                }
                            }
                            Int64 V = (int)Math.Round(d);
                            for (int i = 0; i < 8; i++)
                            {
                                ptmp[i] = (byte)(V & 0xFF);
                                V >>= 8;
                            }
                        }
                        else if (Type == "STRING")
                        {
                            // Each character's low 8 bits become one byte, cut off at Size;
                            // shorter text is zero-padded, so "AB" in a 4-byte field stores 41 42
                            // 00 00.
                            int len = (Size > Value.Length) ? Value.Length : Size;
                            for (int i = 0; i < len; i++)
                            {
                                ptmp[i] = (byte)Value[i];
                            }
                        }
                        else if (Type == "INT8" || Type == "UINT8"
                                || Type == "INT16" || Type == "UINT16"
                                || Type == "INT32" || Type == "UINT32"
                                || Type == "INT64" || Type == "UINT64")
                        {
                            // All integer type names share one path; text that does not parse as a
                            // 32-bit int is stored as 0, and the field still counts as written.
                            int h = 0;
                            try
                            {
                                h = Convert.ToInt32(Value);
                            }
                            catch { }
                            Int64 V = h;//int to int64
                            // Integer scaling: 12 with Fraction 2 becomes 1200, and 1234 with
                            // Fraction -2 becomes 12, since integer division drops the remainder;
                            // -1234 gives -12.
                            if (Fraction >= 0)
                            {
                                while (Fraction-- > 0)
                                {
                                    V *= 10;
                                }
                            }
                            else
                            {
                                while (Fraction++ < 0)
                                {
                                    V = V / 10;
                                }
                            }
                            // Size bytes low first: 300 in a one-byte field keeps 0x2C, and a
                            // negative value fills its higher bytes with 0xFF.
                            for (int i = 0; i < Size; i++)
                            {
                                ptmp[i] = (byte)(V & 0xFF);
                                V >>= 8;
                            }
                        }
                    }
                }

                // Exactly Size bytes go to the record position, so the caller can advance by the
                // returned count.
                for (int i = 0; i < Size; i++)
                    p[startIndex + i] = ptmp[i];
                // A Size of 0 returns 0, which HashAddNodes takes as the end of the field list.
                return Size;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private int HashAddNodes(DataRowView Query, XmlNodeList Nodes, ref byte[] p
            , int Length)
        {
            XmlNode curNode;
            int j = 0;
            int result = 0;

            // ptmp is the same array as p, so this clears the first Length bytes of the caller's
            // staging buffer. That buffer is reused across rows, and clearing it keeps a record
            // from carrying bytes of the row before.
            byte[] ptmp = p;
            for (int i = 0; i < Length; i++)
            {
                ptmp[i] = HASH_EMPTY_BYTE;
            }
            // Fields are laid out back to back in config order; j is the offset of the next field
            // and Length - j the room left for it.
            for (int i = 0; i < Nodes.Count; i++)
            {
                curNode = Nodes.Item(i);
                int n = HashAddNodeOne(Query, curNode, ref p, j, Length - j);
                if (n > 0)
                    j += n;
                else
                {
                    result = n;
                    break;
                }
            }
            // Returns the bytes written, or the first negative code. A zero-size field ends the
            // walk with result 0, so the bytes written before it are returned.
            if (result == 0)
                return j;
            else
                return result;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        private int HashAdd(ref byte[] HashTab, ref byte[] HashData, UInt32 BlockSize
            , UInt32 BlockMax, byte[] In, UInt32 InWidth, UInt32 MaxBlockNum, UInt16 Hash, byte[] Buf, int BlockNum, int cover, out UInt16 posOut)
        {
            // Stores Buf, BlockNum blocks of BlockSize bytes, in the first run of free blocks and
            // links it into the chain for Hash. In is the key of InWidth bytes that HashSeek
            // compares at offset 2 of each block. With cover above zero, an existing entry with
            // the same key is deleted first. On success posOut is the first block used.
            posOut = 0;
            UInt32 i = 0;
            UInt32 j = 0;
            int BlockP = 0;
            UInt16 NullPos = 0;
            UInt16 TmpHash = 0;
            int r = 0;
            bool bDo = true;
            byte B0, B1;

            if (HashTab == null || HashData == null || In == null || Buf == null)
                return HASH_ERR_PARA;
            /* 判断当前是否数据满 */
            for (i = 0; i < BlockMax; i++)
            {
                // Tries each start index i in turn, looking for BlockNum consecutive blocks whose
                // links read HASH_FREE; with BlockNum 2, a used block 0 and free blocks 1 and 2
                // give NullPos 1.
                for (j = 0; j < BlockNum; j++)
                {
                    BlockP = (int)((i + j) * BlockSize);
                    if ((UInt16)HashData[BlockP] + ((UInt16)HashData[BlockP + 1] << 8) != HASH_FREE)
                        break;
                }
                if (j == BlockNum)
                {
                    NullPos = (UInt16)i;
                    break;
                }
            }
            // No run found from any of the BlockMax start indexes, so nothing is written and the
            // data area is reported full.
            if (i == BlockMax)/*数据满*/
                return HASH_ERR_FULL_DATA;
            // The free run is chosen before any old entry is removed, so blocks freed by a
            // replacement are not reused for it in this call.
            while (bDo)
            {
                bDo = false;
                // The loop repeats only after a deletion, so the second seek sees the chain
                // without the old entry and lands in the blank-table or chain-end case.
                r = HashSeek(ref HashTab, ref HashData, BlockSize, BlockMax, In, InWidth, Hash, out TmpHash);
                switch (r)
                {
                    case HASH_ERR_OK:/* 存在 */
                        // Replacement mode removes the old record and its extension blocks;
                        // HashDelete's result is not checked.
                        if (cover > 0)
                        {
                            r = HashDelete(ref HashTab, ref HashData, BlockSize, BlockMax, In, InWidth, MaxBlockNum, Hash);
                            bDo = true;
                        }
                        else
                            return HASH_ERR_EXIST_DATA;
                        break;
                    // Empty slot: the slot now points straight at the new block.
                    case HASH_ERR_BLANK_TAB:/* 散列表为空 */
                        BlockP = Hash * HASH_TYPE_SIZE;
                        B0 = (byte)(NullPos & 0xFF);
                        B1 = (byte)(NullPos >> 8);
                        HashTab[BlockP + 0] = B0;
                        HashTab[BlockP + 1] = B1;
                        break;
                    // Key not in the chain: TmpHash is the last block, and its link is repointed
                    // from the end marker to the new block. The new block's own link is whatever
                    // Buf's first two bytes hold, so a layout whose first field is a two-byte Next
                    // source ends the chain there.
                    case HASH_ERR_END_DATA:/* 到达链尾 */
                        BlockP = (int)((int)TmpHash * BlockSize);
                        B0 = (byte)(NullPos & 0xFF);
                        B1 = (byte)(NullPos >> 8);
                        HashData[BlockP + 0] = B0;
                        HashData[BlockP + 1] = B1;
                        break;
                    // Any other seek result, such as a free link met mid-chain, is returned
                    // without writing anything.
                    default:
                        return r;
                }
            }
            // The record fills blocks NullPos to NullPos + BlockNum - 1, the run found free above.
            BlockP = NullPos * (int)BlockSize;
            for (i = 0; i < BlockNum * BlockSize; i++)
            {
                HashData[BlockP + i] = Buf[i];
            }
            posOut = NullPos;
            return HASH_ERR_OK;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private int HashDelete(ref byte[] HashTab, ref byte[] HashData, UInt32 BlockSize
            , UInt32 BlockMax, byte[] In, UInt32 InWidth, UInt32 MaxBlockNum, UInt16 Hash)
        {
            // Unlinks the entry whose key matches In from the chain for Hash, then frees its block
            // and the HASH_EXTERN blocks after it. A free-link result from HashSeek is handled
            // like a match, so the block the seek stopped on is removed.
            int i;
            int BlockP = 0;
            UInt16 TmpHashH = 0;
            UInt16 TmpHashL = 0;
            UInt16 TmpHash = 0;
            UInt16 BlockPos;
            int r = 0;

            if (HashTab == null || HashData == null || In == null)
                return HASH_ERR_PARA;

            r = HashSeek(ref HashTab, ref HashData, BlockSize, BlockMax, In, InWidth, Hash, out BlockPos);
            switch (r)
            {
                case HASH_ERR_OK:
                case HASH_ERR_BLANK_DATA:
                    BlockP = BlockPos * (int)BlockSize;
                    // TmpHashL is the removed block's successor, which takes its place in the
                    // chain.
                    TmpHashL = (UInt16)((UInt16)HashData[BlockP] + ((UInt16)HashData[BlockP + 1] << 8));
                    BlockP = (int)(Hash * HASH_TYPE_SIZE);
                    TmpHashH = (UInt16)(HashTab[BlockP] + (HashTab[BlockP + 1] << 8));
                    // If the removed block is the chain head, the slot takes its successor, or
                    // becomes free when the block was the only one.
                    if (TmpHashH == BlockPos)
                    {
                        if (TmpHashL == HASH_END)
                        {
                            HashTab[BlockP] = (byte)(HASH_FREE & 0xFF);
                            HashTab[BlockP + 1] = (byte)(HASH_FREE >> 8);
                        }
                        else
                        {
                            HashTab[BlockP] = (byte)(TmpHashL & 0xFF);
                            HashTab[BlockP + 1] = (byte)(TmpHashL >> 8);
                        }
                    }
                    else
                    {
                        // Otherwise the walk goes from the head to the block whose link points at
                        // the removed block, and that link is given the successor; with chain 5 ->
                        // 9 -> end, removing 9 sets block 5's link to the end marker.
                        TmpHash = TmpHashH;
                        do
                        {
                            BlockP = TmpHash * (int)BlockSize;
                            if ((UInt16)((UInt16)HashData[BlockP] + ((UInt16)HashData[BlockP + 1] << 8)) == BlockPos)
                                break;
                            TmpHash = (UInt16)(HashData[BlockP] + (HashData[BlockP + 1] << 8));
                        } while (true);
                        BlockP = TmpHash * (int)BlockSize;
                        HashData[BlockP] = (byte)(TmpHashL & 0xFF);
                        HashData[BlockP + 1] = (byte)(TmpHashL >> 8);
                    }
                    // The removed block is filled with 0xFF, so its link reads HASH_FREE and
                    // HashAdd's free-run search can reuse it.
                    BlockP = BlockPos * (int)BlockSize;
                    for (i = 0; i < BlockSize; i++)
                    {
                        HashData[BlockP + i] = HASH_FREE_BYTE;
                    }
                    // Following blocks are freed while their link reads HASH_EXTERN; the walk
                    // stops at the first that does not, or when the loop's bound checks fail.
                    for (i = 1; i < BlockMax && (BlockPos = (UInt16)(BlockPos + 1)) < MaxBlockNum; i++)
                    {
                        BlockP = BlockPos * (int)BlockSize;
                        if ((UInt16)((UInt16)HashData[BlockP] + ((UInt16)HashData[BlockP + 1] << 8)) != HASH_EXTERN)
                            break;
                        for (i = 0; i < (int)BlockSize; i++)
                        {
                            HashData[BlockP + i] = HASH_FREE_BYTE;
                        }
                    }
                    break;
                default:
                    return r;
            }
            return HASH_ERR_OK;
        }

        /// <summary>
        /// 查询散列表
        /// </summary>
        private int HashSeek(ref byte[] HashTab, ref byte[] HashData, UInt32 BlockSize
            , UInt32 BlockMax, byte[] In, UInt32 InWidth, UInt16 Hash, out UInt16 posOut)
        {
            // Follows the chain for Hash, looking for a block whose bytes from offset 2 equal the
            // InWidth bytes of In. It returns HASH_ERR_OK with posOut at the match,
            // HASH_ERR_END_DATA with posOut at the last block, and HASH_ERR_BLANK_DATA when a link
            // reads free. An empty slot gives HASH_ERR_BLANK_TAB with posOut 0.
            int BlockP = 0;
            UInt16 TmpHash = 0;
            posOut = 0;

            if (HashTab == null || HashData == null || In == null)
            {
                return HASH_ERR_PARA;
            }

            BlockP = Hash * HASH_TYPE_SIZE;
            TmpHash = (UInt16)(HashTab[BlockP] + (HashTab[BlockP + 1] << 8));
            if (TmpHash == HASH_FREE)
                return HASH_ERR_BLANK_TAB;
            int i;
            byte[] InTmp;
            UInt32 j;
            // BlockMax caps the steps, so a chain that loops back on itself ends with
            // HASH_ERR_END_DATA and does not run forever.
            for (i = 0; i < BlockMax; i++)
            {
                posOut = TmpHash;
                BlockP = (int)((int)TmpHash * BlockSize);
                // The successor is read before the key test, so after a miss TmpHash already holds
                // the next block while posOut still names the current one.
                TmpHash = (UInt16)(HashData[BlockP] + (HashData[BlockP + 1] << 8));
                BlockP += HASH_TYPE_SIZE;
                InTmp = In;
                for (j = 0; j < InWidth; j++)
                {
                    if (InTmp[j] != HashData[BlockP + j])
                        break;
                }
                // All InWidth key bytes matched, so posOut is the found block.
                if (j == InWidth)
                    break;
                if (TmpHash == HASH_END)
                    return HASH_ERR_END_DATA;
                if (TmpHash == HASH_FREE)
                    return HASH_ERR_BLANK_DATA;
            }
            if (i == BlockMax)
                return HASH_ERR_END_DATA;
            return HASH_ERR_OK;
        }

        /// <summary>
        /// 返回设备列表二进制文件的长度
        /// </summary>
        public void HashDeviceMax(out int MaxHashTab, out int MaxHashData, string configFile)
        {
            // Reports the device table and data byte sizes from the config so a caller can size
            // its buffers; Init's configuration exception propagates.
            MaxHashTab = 0;
            MaxHashData = 0;
            Init("Device", configFile);
            MaxHashTab = DeviceTabBufSize;
            MaxHashData = DeviceDataBufSize;
        }

        /// <summary>
        /// 返回产品列表二进制文件的长度
        /// </summary>
        public void HashProductMax(out int MaxHashTab, out int MaxHashData, string configFile)
        {
            // Product counterpart of HashDeviceMax.
            MaxHashTab = 0;
            MaxHashData = 0;
            Init("Product", configFile);
            MaxHashTab = ProductTabBufSize;
            MaxHashData = ProductDataBufSize;
        }

        /// <summary>
        /// 生成设备列表二进制
        /// </summary>
        public int ToHashDevice(out byte[] HashTab, out byte[] HashData, string sql, string configFile, out uint num)
        {
            // Builds the device table and data arrays from the rows of sql, using the layouts in
            // configFile, and sets num to the rows stored or replaced. It returns an api sign
            // value, HASH_ERR_PARA for an empty argument, or HASH_ERR_FILE for a Data element
            // without children. Init and config errors raised before the row loop come out as
            // exceptions.
            num = 0;
            HashTab = null;
            HashData = null;
            uint i;
            UInt16 pos;
            int r, ret, result;
            uint NewCnt;
            DataView Query;
            string tmps;
            int BlockNum;
            byte[] ptmp;
            int Id;
            string str;
            int iType;
            // Empty sql or config path returns before allocation, so HashTab and HashData stay
            // null.
            if (sql.Length <= 0 || configFile.Length <= 0)
                return HASH_ERR_PARA;
            Init("Device", configFile);
            // Arrays are allocated before the query runs, so a database error or empty result
            // still hands back full-size, zero-filled arrays.
            HashTab = new byte[DeviceTabBufSize];
            HashData = new byte[DeviceDataBufSize];
            result = api.SuccessSign;
            NewCnt = 0;
            Query = new DataView();
            try
            {
                // The query goes through SqlHelper when the api reports an ODBC connection and
                // through OledbHelper otherwise; any exception from either gives DataBaseSign.
                if (api.DatabaseConnection == API.ConnectionType.ODBC)
                    Query = SqlHelper.ExecuteDataTable(CommandType.Text, sql).DefaultView;
                else
                    Query = OledbHelper.ExecuteDataTable(CommandType.Text, sql).DefaultView;
            }
            catch
            {
                result = api.DataBaseSign;
            }
            if (result == api.SuccessSign)
            {
                if (Query.Count <= 0)
                    result = api.NoRecordSign;
            }
            if (result == api.SuccessSign)
            {
                // Every table and data byte is set to 0xFF, so all slots and block links read
                // HASH_FREE before the first insert.
                for (i = 0; i < HashTab.Length; i++)
                {
                    HashTab[i] = HASH_FREE_BYTE;
                }

                for (i = 0; i < HashData.Length; i++)
                {
                    HashData[i] = HASH_FREE_BYTE;
                }
                BlockNum = 0;
                iType = 0;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(configFile);
                XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                    throw new Exception("");
                // Data's child nodes are the per-type record layouts.
                XmlNode haseNode = tmpNode.SelectSingleNode("Data");
                if (haseNode == null || haseNode.ChildNodes.Count < 1)
                    return HASH_ERR_FILE;
                try
                {
                    // HashIn names the column whose id is both the key and the source of the
                    // device type.
                    str = haseNode.Attributes["HashIn"].Value;
                    // One staging buffer sized for the largest record is reused for every row.
                    ptmp = new byte[DevicePerMaxSize];
                    for (r = 0; r < Query.Count; r++)
                    {
                        Id = Convert.ToInt32(Query[r][str]);
                        iType = DeviceIdGetType(Id);
                        XmlNodeList Nodes = haseNode.ChildNodes;
                        ret = 0;
                        // The first Data child whose Type attribute equals the id's type supplies
                        // the block count and the field list; a row whose type matches none leaves
                        // ret 0 and is skipped.
                        for (i = 0; i < Nodes.Count; i++)
                        {
                            XmlNode curNode = Nodes.Item((int)i);
                            tmps = curNode.Attributes["Type"].Value;
                            if (Convert.ToInt32(tmps) == iType)
                            {
                                tmps = curNode.Attributes["BlockNum"].Value;
                                BlockNum = Convert.ToInt32(tmps);
                                Nodes = curNode.ChildNodes;
                                ret = HashAddNodes(Query[r], Nodes, ref ptmp, BlockNum * DeviceDataPer);
                                break;
                            }
                        }
                        if (ret > 0)
                        {
                            // The key is the id's four bytes low first, the same bytes HashSeek
                            // compares at offset 2; 0x01020304 gives 04 03 02 01.
                            byte[] Src = new byte[4];
                            for (int k = 0; k < 4; k++)
                                Src[k] = (byte)(Id >> (k * 8));
                            ret = HashAdd(ref HashTab, ref HashData, (UInt32)DeviceDataPer, (UInt32)DeviceDataMax
                                , Src, 4, (UInt32)DeviceBlockMaxNum, HashCalcDevice(Id), ptmp, BlockNum, 1, out pos);
                            // Stored and replaced rows both count; a full data area sets
                            // MoreHashSign, and the other codes leave the row unstored.
                            switch ((UInt16)ret)
                            {
                                case HASH_ERR_EXIST_DATA:
                                case HASH_ERR_OK:
                                    NewCnt++;
                                    break;
                                case HASH_ERR_BLANK_TAB:
                                    break;
                                case HASH_ERR_FULL_DATA:
                                    result = api.MoreHashSign;
                                    break;
                                case HASH_ERR_ID:
                                    break;
                                case HASH_ERR_PARA:
                                    break;
                            }
                        }
                        // The row loop ends once result holds a non-zero value.
                        if (result != 0)
                            break;
                    }
                }
                catch
                {
                    // An exception while reading rows or fields, such as a non-numeric id or a
                    // missing attribute, gives HashSign; rows inserted before it stay in the
                    // arrays and in num.
                    result = api.HashSign;
                }
            }
            num = NewCnt;
            return result;
        }

        /// <summary>
        /// 生成产品列表二进制
        /// </summary>
        public int ToHashProduct(out byte[] HashTab, out byte[] HashData, string sql, string configFile, out uint num)
        {
            // Same build as ToHashDevice for products, except that every row uses one layout: the
            // BlockNum attribute and the child fields of Data itself.
            num = 0;
            HashTab = null;
            HashData = null;
            uint i;
            UInt16 pos;
            int r, ret, result;
            uint NewCnt;
            DataView Query;
            string tmps;
            int BlockNum;
            byte[] ptmp;
            int Id;
            string str;
            if (sql.Length <= 0 || configFile.Length <= 0)
                return HASH_ERR_PARA;
            Init("Product", configFile);
            HashTab = new byte[ProductTabBufSize];
            HashData = new byte[ProductDataBufSize];
            result = api.SuccessSign;
            NewCnt = 0;
            Query = new DataView();
            try
            {
                if (api.DatabaseConnection == API.ConnectionType.ODBC)
                    Query = SqlHelper.ExecuteDataTable(CommandType.Text, sql).DefaultView;
                else
                    Query = OledbHelper.ExecuteDataTable(CommandType.Text, sql).DefaultView;
            }
            catch
            {
                result = api.DataBaseSign;
            }
            if (result == api.SuccessSign)
            {
                if (Query.Count <= 0)
                    result = api.NoRecordSign;
            }
            if (result == api.SuccessSign)
            {
                for (i = 0; i < HashTab.Length; i++)
                {
                    HashTab[i] = HASH_FREE_BYTE;
                }

                for (i = 0; i < HashData.Length; i++)
                {
                    HashData[i] = HASH_FREE_BYTE;
                }
                BlockNum = 0;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(configFile);
                XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                    throw new Exception("");
                XmlNode haseNode = tmpNode.SelectSingleNode("Data");
                if (haseNode == null || haseNode.ChildNodes.Count < 1)
                    return HASH_ERR_FILE;
                try
                {
                    str = haseNode.Attributes["HashIn"].Value;
                    // Block count is read once from Data and applies to every row.
                    tmps = haseNode.Attributes["BlockNum"].Value;
                    BlockNum = Convert.ToInt32(tmps);
                    ptmp = new byte[ProductPerMaxSize];
                    XmlNodeList Nodes = haseNode.ChildNodes;
                    for (r = 0; r < Query.Count; r++)
                    {
                        Id = Convert.ToInt32(Query[r][str]);
                        ret = HashAddNodes(Query[r], Nodes, ref ptmp, BlockNum * ProductDataPer);
                        if (ret > 0)
                        {
                            // The key is the low two bytes of the id, low first, and the hash is
                            // its low 12 bits; ids that agree in those 16 bits share one key, so a
                            // later row replaces an earlier one.
                            byte[] Src = new byte[2];
                            for (int k = 0; k < 2; k++)
                                Src[k] = (byte)(Id >> (k * 8));
                            // Codes not listed in the switch leave the row unstored and uncounted.
                            switch (HashAdd(ref HashTab, ref HashData, (UInt32)ProductDataPer, (UInt32)ProductDataMax
                                , Src, 2, (ushort)ProductBlockMaxNum, HashCalcProduct((UInt16)Id), ptmp, BlockNum, 1, out pos))
                            {
                                case HASH_ERR_OK:
                                case HASH_ERR_EXIST_DATA:
                                    NewCnt++;
                                    break;
                                case HASH_ERR_END_DATA:
                                    break;
                                case HASH_ERR_FULL_DATA:
                                    result = api.MoreHashSign;
                                    break;
                                case HASH_ERR_PARA:
                                    break;
                            }
                        }
                        if (result != 0)
                            break;
                    }
                }
                catch
                {
                    result = api.HashSign;
                }
            }
            num = NewCnt;
            return result;
        }
        private void BlockTotal(string configFile, ref int blockTotalTAB, ref int blockTotalSize
            , ref int blockTotalDATA, ref int blockSizeDATA, ref int blockMaxData)
        {
            // Reads Table BlockTotal and BlockSize, then Data BlockTotal, BlockSize and BlockMax,
            // into the ref arguments. A missing element throws a plain exception, and a missing
            // attribute throws NullReferenceException.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFile);
            XmlNode tmpNode = xmlDoc.SelectSingleNode("Hash"); ;
            if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                throw new Exception("");
            string strTmp = "";
            XmlNode hashNode = tmpNode.SelectSingleNode("Table");
            if (hashNode == null || hashNode.ChildNodes.Count < 1)
                throw new Exception("");
            strTmp = hashNode.Attributes["BlockTotal"].Value;
            blockTotalTAB = Convert.ToInt32(strTmp);
            strTmp = hashNode.Attributes["BlockSize"].Value;
            blockTotalSize = Convert.ToInt32(strTmp);
            hashNode = tmpNode.SelectSingleNode("Data");
            if (hashNode == null || hashNode.ChildNodes.Count < 1)
                throw new Exception("");
            strTmp = hashNode.Attributes["BlockTotal"].Value;
            blockTotalDATA = Convert.ToInt32(strTmp);
            strTmp = hashNode.Attributes["BlockSize"].Value;
            blockSizeDATA = Convert.ToInt32(strTmp);
            DeviceDataBufSize = DeviceDataMax * DeviceDataPer;
            strTmp = hashNode.Attributes["BlockMax"].Value;
            blockMaxData = Convert.ToInt32(strTmp);
        }

        /// <summary>
        /// 根据散列表和生成生成散列表二进制生成xml文件
        /// </summary>
        public int ToDatabase_Device(byte[] HashTab, byte[] HashData, string configFile, string XMLPath)
        {
            // Decodes a device data array into XML. It writes a file holding an empty Device root,
            // then appends one Data element per used block, with one attribute per configured
            // field. It returns HASH_ERR_PARA for a null argument and 1 after the scan.
            uint i;
            uint j = 0;
            int result = api.SuccessSign;
            if (HashTab == null)
                return HASH_ERR_PARA;
            if (HashData == null)
                return HASH_ERR_PARA;
            if (XMLPath == null)
                return HASH_ERR_PARA;
            int TabMax, TabPer;
            int DataMax, DataPer;
            int DataBlockMax;
            TabMax = 0;
            TabPer = 0;
            DataMax = 0;
            DataPer = 0;
            DataBlockMax = 0;
            if (result == api.SuccessSign)
            {
                // Of these sizes only DataMax and DataPer drive the scan.
                BlockTotal(configFile, ref TabMax, ref TabPer, ref DataMax
                    , ref DataPer, ref DataBlockMax);
                string HashTabHex;

                HashTabHex = "";
                HashTabHex = api.ByteArrayToHexString(HashData);

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(configFile);
                XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                    throw new Exception("");
                XmlNode haseNode = tmpNode.SelectSingleNode("Data");
                if (haseNode == null || haseNode.ChildNodes.Count < 1)
                    throw new Exception("");
                XmlDocument myXmlDocument = new XmlDocument();
                // Creates or overwrites XMLPath with an empty Device root and reloads it so
                // elements can be appended; the final Save rewrites the same path.
                XmlTextWriter textWriter = new XmlTextWriter(XMLPath, System.Text.Encoding.UTF8);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("Device");
                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();
                textWriter.Close();
                try
                {
                    myXmlDocument.Load(XMLPath);
                }
                catch
                {
                }
                XmlNode DataRootNode = myXmlDocument.DocumentElement;

                int Id = 1;
                int iType = 1;
                int BlockNum = 1;
                while (true)
                {
                    // Takes the first six bytes of block j: two for the link and four for the
                    // device id key. Indexes past the end of HashData stay zero, because the
                    // exception is swallowed.
                    byte[] HashBufTmp = new byte[6];
                    string HashVal = "";
                    try
                    {
                        for (int k = 0; k < 6; k++)
                        {
                            HashBufTmp[k] = HashData[j * DataPer + k];
                        }
                    }
                    catch { }
                    HashVal = api.ByteArrayToHexString(HashBufTmp);
                    Id = api.HexToNum(api.LeftToRight(HashVal.Substring(0, 4)));
                    // A pointer of 0xFFFF marks a free block, which is skipped. The scan visits
                    // every block index from 0 to DataMax - 1, so extension blocks are read as blocks
                    // too.
                    if (Id != 0xFFFF)
                    {
                        // The four key bytes give the id, and the id's type selects the layout, as
                        // in ToHashDevice.
                        int tempId = api.HexToNum(api.LeftToRight(HashVal.Substring(4)));
                        iType = api.DeviceIdGetType(Convert.ToUInt32(tempId));
                        XmlNodeList myNodeList = null;
                        XmlNodeList Nodes = haseNode.ChildNodes;
                        string strTmp = "";
                        // Finds the first Data child whose Type matches, taking its block count
                        // and field list.
                        for (i = 0; i < Nodes.Count; i++)
                        {
                            XmlNode curNode = Nodes.Item((int)i);
                            strTmp = curNode.Attributes["Type"].Value;
                            if (Convert.ToInt32(strTmp) == iType)
                            {
                                strTmp = curNode.Attributes["BlockNum"].Value;
                                BlockNum = Convert.ToInt32(strTmp);
                                myNodeList = curNode.ChildNodes;
                                break;
                            }
                        }
                        // The record is read from block j over BlockNum blocks; a type with no
                        // layout leaves myNodeList null, and nothing is written for this block.
                        int Length = DataPer * BlockNum;
                        byte[] HashBuf = new byte[Length];
                        string tmpH = "";
                        try
                        {
                            for (int k = 0; k < Length; k++)
                            {
                                HashBuf[k] = HashData[j * DataPer + k];
                            }
                        }
                        catch { }
                        tmpH = api.ByteArrayToHexString(HashBuf);
                        string subType = "";
                        string subValue = "";
                        string Data = "";
                        int subLen = 0;
                        if (myNodeList != null)
                        {
                            XmlElement xmlsub = myXmlDocument.CreateElement("Data");
                            for (i = 0; i < myNodeList.Count; i++)
                            {
                                XmlNode curNode = myNodeList.Item((int)i);
                                subType = curNode.Attributes["Type"].Value;
                                subValue = curNode.Attributes["Source"].Value;
                                subLen = Convert.ToInt32(curNode.Attributes["Size"].Value);
                                // Each field takes Size bytes, two hex characters per byte, from
                                // the front of tmpH in config order, the same order HashAddNodeOne
                                // used to lay them out.
                                Data = tmpH.Substring(0, subLen * 2);
                                tmpH = tmpH.Substring(subLen * 2);
                                if (subType.ToUpper().Trim() == "STRING")
                                {
                                    // Text fields drop their zero padding.
                                    Data = api.ByteToString(api.HexStringToByteArray(Data)).Replace("\0", "");
                                }
                                else
                                {
                                    Data = api.LeftToRight(Data);
                                    Data = api.HexToNum(Data).ToString();
                                }
                                // The attribute name is Source without its @ or # marks, so
                                // "@Name" becomes Name.
                                subValue = subValue.Replace("@", "").Replace("#", "");
                                string tmpStr = "";
                                try
                                {
                                    // An attribute not yet set makes this throw and leaves tmpStr
                                    // empty; an existing one gives non-empty text, so a repeated
                                    // name gets the field index appended, for example Name_3.
                                    tmpStr = xmlsub.Attributes[subValue].ToString();

                                }
                                catch { }
                                if (tmpStr.Length > 0)
                                    subValue = subValue + "_" + i.ToString();
                                xmlsub.SetAttribute(subValue, Data);
                            }
                            DataRootNode.AppendChild(xmlsub);
                        }
                    }
                    j++;
                    // The loop ends only here, after block index DataMax - 1 has been processed.
                    if (j >= DataMax)
                        result = 1;
                    if (result > 0)
                        break;
                }
                myXmlDocument.Save(XMLPath);
            }
            return result;
        }

        /// <summary>
        /// 根据散列表和生成生成散列表二进制生成xml文件
        /// </summary>
        public int ToDatabase_Product(byte[] HashTab, byte[] HashData, string configFile, string XMLPath)
        {
            // Same decoding as ToDatabase_Device for products, with a single layout taken from
            // Data's BlockNum attribute and children; the root element is likewise named Device.
            uint i;
            uint j = 0;
            int result = api.SuccessSign;
            if (HashTab == null)
                return HASH_ERR_PARA;
            if (HashData == null)
                return HASH_ERR_PARA;
            if (XMLPath == null)
                return HASH_ERR_PARA;
            int TabMax, TabPer;
            int DataMax, DataPer;
            int DataBlockMax;
            TabMax = 0;
            TabPer = 0;
            DataMax = 0;
            DataPer = 0;
            DataBlockMax = 0;
            if (result == api.SuccessSign)
            {
                BlockTotal(configFile, ref TabMax, ref TabPer, ref DataMax
                    , ref DataPer, ref DataBlockMax);
                string HashTabHex;

                HashTabHex = "";
                HashTabHex = api.ByteArrayToHexString(HashData);
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(configFile);
                XmlNode tmpNode = xmldoc.SelectSingleNode("Hash");
                if (tmpNode == null || tmpNode.ChildNodes.Count < 1)
                    throw new Exception("");
                XmlNode haseNode = tmpNode.SelectSingleNode("Data");
                if (haseNode == null || haseNode.ChildNodes.Count < 1)
                    throw new Exception("");
                XmlDocument myXmlDocument = new XmlDocument();
                XmlTextWriter textWriter = new XmlTextWriter(XMLPath, System.Text.Encoding.UTF8);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("Device");
                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();
                textWriter.Close();
                // Unlike the device version, a failure to reload the new file propagates here.
                myXmlDocument.Load(XMLPath);
                XmlNode DataRootNode = myXmlDocument.DocumentElement;
                int ProductId = 1;
                int BlockNum = 1;
                while (true)
                {
                    byte[] HashBufTmp = new byte[6];
                    string HashVal = "";
                    try
                    {
                        for (int k = 0; k < 6; k++)
                        {
                            HashBufTmp[k] = HashData[j * DataPer + k];
                        }
                    }
                    catch { }
                    HashVal = api.ByteArrayToHexString(HashBufTmp);
                    ProductId = api.HexToNum(api.LeftToRight(HashVal.Substring(0, 4)));
                    // Blocks whose link reads 0xFFFF or 0 are skipped.
                    if (ProductId != 0xFFFF && ProductId != 0)
                    {
                        BlockNum = api.HexToNum(api.LeftToRight(HashVal.Substring(4)));
                        XmlNodeList myNodeList = null;
                        XmlNodeList Nodes = haseNode.ChildNodes;
                        myNodeList = Nodes;
                        // Record length is Data's BlockNum times the block size, the same for
                        // every product.
                        int Length = DataPer * Convert.ToInt32(haseNode.Attributes["BlockNum"].Value);
                        byte[] HashBuf = new byte[Length];
                        string tmpH = "";
                        try
                        {
                            for (int k = 0; k < Length; k++)
                            {
                                HashBuf[k] = HashData[j * DataPer + k];
                            }
                        }
                        catch { }
                        tmpH = api.ByteArrayToHexString(HashBuf);
                        string subType = "";
                        string subValue = "";
                        string Data = "";
                        int subLen = 0;
                        XmlElement xmlsub = myXmlDocument.CreateElement("Data");
                        if (myNodeList != null)
                        {
                            for (i = 0; i < myNodeList.Count; i++)
                            {
                                XmlNode curNode = myNodeList.Item((int)i);
                                subType = curNode.Attributes["Type"].Value;
                                subValue = curNode.Attributes["Source"].Value;
                                subLen = Convert.ToInt32(curNode.Attributes["Size"].Value);
                                Data = tmpH.Substring(0, subLen * 2);
                                tmpH = tmpH.Substring(subLen * 2);
                                if (subType.ToUpper().Trim() == "STRING")
                                {
                                    Data = api.ByteToString(api.HexStringToByteArray(Data)).Replace("\0", "");
                                }
                                else
                                {
                                    Data = api.LeftToRight(Data);
                                    Data = api.HexToNum(Data).ToString();
                                }
                                subValue = subValue.Replace("@", "").Replace("#", "");
                                // A repeated attribute name overwrites the earlier value, because
                                // SetAttribute replaces it; the device version appends an index
                                // instead.
                                xmlsub.SetAttribute(subValue, Data);
                            }
                        }
                        DataRootNode.AppendChild(xmlsub);
                    }
                    j++;
                    // After block DataMax - 1 the scan stops with result 1, which is the value
                    // returned.
                    if (j >= DataMax)
                        result = 1;
                    if (result > 0)
                        break;
                }
                myXmlDocument.Save(XMLPath);
            }
            return result;
        }
    }
}

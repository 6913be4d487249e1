/*
 * Reads device flash or EEPROM back and compares it with a file, dumps EEPROM to a file, and
 * writes EEPROM from a file or from the EepromDATA string, all through a paged hex packet
 * exchange. Every public method checks the lock and the MID, DeviceType and DID state, calls
 * InitData, and loads sizes and page lengths from DeviceInfoAll.xml. It then loops: it advances
 * the shared FCS counter, builds a hex packet into data and key, calls SendData and parses the hex
 * reply. Reply offsets are character positions in that hex string, and the count the device
 * reports back decides whether another page is requested. Failures the checks find are returned as
 * the shared status codes.
 */
using System;
using System.IO;

namespace TORVITRO
{
    /// <summary>
    /// API:DLLCOM類別
    /// </summary>
    public partial class API : iAPI
    {
        #region 實際使用可參考
        #region FLASH燒錄
        /// <summary>
        /// Reads flash back page by page with command 51 (type 1) or 59 (others) and compares it
        /// with FileP. When the extension is .hex the file is decoded by HexToBin.ConvertHexToBin;
        /// otherwise its raw bytes are used. Returns SuccessSign on a match, VerifySign on a
        /// mismatch, or the code from a guard, ErrorPackage or MasterLinkSign.
        /// </summary>
        public int FlashVerify(string FileP)
        {
            #region 4020/5000作法
            int EepSize;
            int EepAddr;

            int FlashSize;
            int FlashAddr;
            int EepPage;
            int FlashPage;
            int EepReserve;

            string DataTemp;
            string MergeData;

            //呼叫hextobin轉檔類別
            HexToBin AUTH;

            // The guards run in this order, so a locked DLL reports LockSign even when the file is
            // missing. DID is required only when DeviceType is not 1, because type 1 packets carry
            // no DID field.
            if (LockStatus.ToString() != "0") return LockSign;//判斷DLL是否上鎖
            if (!File.Exists(FileP)) return FileExistSign;//判斷檔案是否存在
            if (MID == 0) return NoMasterID;//判斷MasterID是否為空值
            if (DeviceType == 0) return NoDeviceTypeSign;//判斷DeviceType是否為空值
            if (DeviceType != 1 && DID == 0) return DidNotFoundSign;//判斷DID是否為空值

            // InitData runs only after every guard passes, so a rejected call returns before it.
            InitData();

            EepSize = 0;//電子錄大小
            EepAddr = 0;//電子錄位址
            FlashSize = 0;//快閃儲存體大小
            FlashAddr = 0;//快閃儲存體位址
            EepPage = 0;//電子錄每筆寫入資料數
            FlashPage = 0;//快閃儲存體分頁大小
            EepReserve = 0;//電子錄保留大小

            DataTemp = "";//讀入檔案資料中介字串
            MergeData = "";//讀入檔案合併資料集中字串


            #region 設定讀入資訊
            try
            {
                // XMLSetting fills all seven sizes by ref, and any exception it throws becomes
                // XmlConfigSign.
                XMLSetting(ConfigFilePath + @"DeviceInfoAll.xml",
                    ref FlashSize, ref FlashAddr, ref FlashPage,
                    ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            // A FlashSize of zero or less is reported as an unconfigured device type. This also
            // keeps the Auth buffer and the FlashSize*2 limits below from being built on a zero
            // size.
            if (FlashSize <= 0) return NoDeviceTypeSign;
            
            AUTH = new HexToBin();
            byte[] Auth = new byte[FlashSize];

            #region 判斷副檔名
            string FN_Type = FileP.Substring(FileP.LastIndexOf("."));

            // The extension test ignores case, so .HEX and .Hex also go through HexToBin.
            if (FN_Type.ToLower() == ".hex")
            {
                // Auth is pre-sized to FlashSize bytes before the hex file is decoded into it.
                AUTH.ConvertHexToBin(FileP, ref Auth);
                DataTemp = ByteArrayToHexString(Auth);
            }
            else
                DataTemp = ByteArrayToHexString(File.ReadAllBytes(FileP));

            #endregion

            // DataTemp holds two hex characters per byte, so capping it at FlashSize*2 characters
            // caps the image at FlashSize bytes. For example, FlashSize 4096 allows 8192
            // characters.
            if (DataTemp.Length > FlashSize * 2) DataTemp = DataTemp.Substring(0, FlashSize * 2);

            #endregion

            // An image that yields no bytes is reported as FileExistSign, the same code as a
            // missing file.
            if (DataTemp.Length <= 0) return FileExistSign;

            #endregion

            #region 設定須送出資料

            // FCS is a shared sequence counter that runs 0 to 255 and wraps, with 255 going to 256
            // and then to 0. It is also advanced here, so the first page request carries an FCS
            // two above the value on entry.
            FCS++;
            if (FCS > 255)
                FCS = 0;
            string FCSHEX = NumberToHex(FCS).ToUpper();
            string MIDHEX = FillZero(NumberToHex(MID).ToUpper(), 8);

            string IndexHEX = "0000";
            string DIDHEX = "00000000";
            string AddrHEX = "00000000";

            // MaxPackageNum is the byte count divided by FlashPage, rounded up. For example, 1000
            // bytes with FlashPage 256 is 3 with a remainder, so 4.
            int TotalNum = System.Convert.ToInt32(DataTemp.Length / 2);
            if (TotalNum % FlashPage == 0) MaxPackageNum = System.Convert.ToInt32(TotalNum / FlashPage);
            else MaxPackageNum = System.Convert.ToInt32(TotalNum / FlashPage) + 1;

            int numP = 0;
            int reNumP = 1;
            string reV = " ";
            // ImgP holds the byte count from the last reply. It is seeded at twice the page size
            // so the loop condition passes on the first pass.
            int ImgP = FlashPage * 2;

            // Requests another page only while these all hold: the last reply or its payload is
            // non-empty, and its count is at least the count just requested, so a short page ends
            // the loop. Fewer bytes than the flash size and the file image must also have been
            // collected.
            while (reV != null && reV.Length > 0 && (ImgP >= HexToNum(LeftToRight(IndexHEX))) && MergeData.Length < FlashSize * 2 && MergeData.Length < DataTemp.Length)//判斷是否可有下一筆
            {
                //設定封包
                FCS++;
                if (FCS > 255)
                    FCS = 0;

                FCSHEX = NumberToHex(FCS).ToUpper();
                // Every request asks for a full FlashPage of bytes, whatever remains of the image.
                IndexHEX = FillZero(NumberToHex(FlashPage), 4);
                // The address steps by whole pages from FlashAddr. For example, FlashPage 256 and
                // FlashAddr 0x8000 give 0x8000, 0x8100, 0x8200. Count and address then go through
                // LeftToRight for the wire.
                AddrHEX = FillZero(NumberToHex(numP * FlashPage + FlashAddr), 8);

                numP++;
                CurrentPackageNum = numP;
                IndexHEX = LeftToRight(IndexHEX);
                AddrHEX = LeftToRight(AddrHEX);
                // Packet layout is MID, FCS, command, an optional DID, count, then address. Type 1
                // omits the DID.
                if (DeviceType == 1)
                    data = MIDHEX + FCSHEX + "51" + IndexHEX + AddrHEX;
                else
                {
                    DIDHEX = FillZero(NumberToHex(DID), 8);
                    DIDHEX = LeftToRight(DIDHEX);
                    data = MIDHEX + FCSHEX + "59" + DIDHEX + IndexHEX + AddrHEX;
                }
                // key joins MID and FCS in decimal, so MID 5 with FCS 12 gives "5_12". It and data
                // are both set before SendData is called.
                key = MID.ToString() + "_" + FCS.ToString();
                #region 傳送封包/確認封包回應
                // Cancellation is checked before sending and again after the reply. A cancel
                // raised during SendData therefore discards that reply and returns CancelSign.
                if (isCancelVoid)
                    return CancelSign;
                else
                    reV = SendData();
                if (isCancelVoid)
                    return CancelSign;
                // An empty reply returns MasterLinkSign. A reply that matches neither D1 nor D9
                // for this MID and FCS goes to ErrorPackage for its code.
                if (reV.Length > 0)
                {
                    // A D1 reply carries the returned count at hex characters 12–15, right after
                    // the master ID, FCS and command fields. An 8-character index follows, then
                    // the page data from character 24.
                    if (CheckMID(MIDHEX, FCSHEX, "D1", reV))//確認資料區域MasterID是否符合
                    {
                        ImgP = HexToNum(LeftToRight(reV.Substring(12, 4)));

                        // A zero count appends nothing and leaves reV as the whole reply. The loop
                        // then ends because 0 is below FlashPage.
                        if (ImgP > 0)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(16, 8)));//該筆資料索引號碼
                            reV = reV.Substring(24);//實際需求資料
                            MergeData += reV;
                        }
                    }
                    else if (CheckMID(MIDHEX, FCSHEX, "D9", reV))//確認資料區域MasterID是否符合
                    {
                        int Rev_DID = 0;
                        // A D9 reply echoes the DID at characters 12–19, which moves the count to
                        // 20–23 and the data to character 32. Its page is kept only when that DID
                        // equals DID.
                        Rev_DID = HexToNum(LeftToRight(reV.Substring(12, 8)));
                        ImgP = HexToNum(LeftToRight(reV.Substring(20, 4)));

                        if (ImgP > 0 && Rev_DID == DID)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(24, 8)));//該筆資料索引號碼
                            reV = reV.Substring(32);//實際需求資料
                            MergeData += reV;
                        }
                    }
                    else
                        return ErrorPackage(reV);
                }
                else
                    return MasterLinkSign;
                #endregion
            }
            //比對HEX檔內容
            if (MergeData.Length > FlashSize * 2) MergeData = MergeData.Substring(0, FlashSize * 2);
            // The read-back is cut to the file image length, so bytes read past the image's end on
            // the last page are not compared.
            if (MergeData.Length > DataTemp.Length) MergeData = MergeData.Substring(0, DataTemp.Length);

            // The comparison ignores hex letter case. A differing byte or a read-back shorter than
            // the image returns VerifySign.
            if (DataTemp.ToLower() == MergeData.ToLower())
                return SuccessSign;

            return VerifySign;
            #endregion

        }
        #endregion

        #region 電子錄燒錄
        /// <summary>
        /// Writes the EEPROM image from FileP with command 54 (type 1) or 5C (others). The first
        /// EepReserve bytes of the image are not sent, and no packet addresses them. The loop
        /// consumes DataTemp until it is empty or the device reports fewer bytes than the previous
        /// packet carried. Every acknowledgement needs a positive count, or its error code is
        /// returned.
        /// </summary>
        public int EepWrite(string FileP)
        {
            #region 堆疊

            int EepSize;
            int EepAddr;

            int FlashSize;
            int FlashAddr;
            int EepPage;
            int FlashPage;
            int EepReserve;

            string FCSHEX;
            string MIDHEX;

            string IndexHEX;
            string DIDHEX;
            string DataPageHEX;
            string DataTemp;
            string WriteData;

            string reV;

            byte[] Auth;
            HexToBin AUTH;

            #endregion
            #region 檢查

            if (LockStatus.ToString() != "0") return LockSign;
            if (!File.Exists(FileP)) return FileExistSign;
            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (DeviceType != 1 && DID == 0) return DidNotFoundSign;

            #endregion
            #region 初始化值

            InitData();

            EepSize = 0;//電子錄大小
            EepAddr = 0;//電子錄位址
            FlashSize = 0;//快閃儲存體大小
            FlashAddr = 0;//快閃儲存體位址
            EepPage = 0;//電子錄每筆寫入資料數
            FlashPage = 0;//快閃儲存體分頁大小
            EepReserve = 0;//電子錄保留大小

            FCSHEX = "00";
            MIDHEX = "00000000";

            IndexHEX = "0000";
            DIDHEX = "";
            DataPageHEX = "00000000";
            DataTemp = ""; ;
            WriteData = "";

            Auth = new byte[1];
            AUTH = new HexToBin();

            #endregion
            #region 設定讀入資訊
            try
            {
                XMLSetting(ConfigFilePath + @"DeviceInfoAll.xml",
                    ref FlashSize, ref FlashAddr, ref FlashPage,
                    ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            if (EepSize <= 0) return NoDeviceTypeSign;
            // Auth is sized to the EEPROM before HexToBin fills it.
            Auth = new byte[EepSize];

            #region 判斷副檔名
            string FN_Type = FileP.Substring(FileP.LastIndexOf("."));

            if (FN_Type.ToLower() == ".hex")
            {
                AUTH.ConvertHexToBin(FileP, ref Auth);
                DataTemp = ByteArrayToHexString(Auth);
            }
            else
                DataTemp = ByteArrayToHexString(File.ReadAllBytes(FileP));

            #endregion

            // The image is capped at EepSize bytes (EepSize*2 hex characters) before it is split
            // into pages.
            if (DataTemp.Length > EepSize * 2) DataTemp = DataTemp.Substring(0, EepSize * 2);

            if (DataTemp.Length <= 0) return FileExistSign;

            #endregion
            #region 迴圈開始將資料送出

            int numP = 0;
            // checkP holds the last acknowledged byte count. Its seed is larger than any count
            // this loop sends, so on the first pass only an empty DataTemp can stop it.
            int checkP = EepReserve + EepPage * 2;
            int MaxNum = System.Convert.ToInt32(DataTemp.Length / 2);
            // MaxPackageNum covers the whole capped image, reserve included. For example, 40 bytes
            // with EepPage 16 gives 3.
            if (MaxNum % EepPage == 0) MaxPackageNum = System.Convert.ToInt32(MaxNum / EepPage);
            else MaxPackageNum = System.Convert.ToInt32(MaxNum / EepPage) + 1;

            // FCS advances at the top of every pass, so the pass that breaks out still advances
            // FCS once without sending.
            while (true)
            {
                //設定封包
                FCS++;
                if (FCS > 255)
                    FCS = 0;

                FCSHEX = NumberToHex(FCS).ToUpper();
                MIDHEX = FillZero(NumberToHex(MID).ToUpper(), 8);
                // checkP is compared with the previous packet's count, which is read back from the
                // wire form of IndexHEX through LeftToRight.
                if (DataTemp.Length <= 0 || checkP < HexToNum(LeftToRight(IndexHEX)))//判斷是否可有下一筆
                    break;
                // The first packet starts at EepAddr+EepReserve and covers only the rest of the
                // first page, which keeps later pages aligned to EepPage. Take EepPage 16,
                // EepReserve 4, EepAddr 0 and 40 bytes: 12 bytes (image 4–15) go to address 4, 16
                // bytes (16–31) to 16, then 8 bytes (32–39) to 32.
                if (numP == 0)
                {
                    // When the image fits in one page, everything after the reserve goes out in
                    // this packet. DataTemp is then emptied so the next pass breaks.
                    if (DataTemp.Length <= EepPage * 2)
                    {
                        IndexHEX = FillZero(NumberToHex(DataTemp.Substring(EepReserve * 2).Length / 2), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp.Substring(EepReserve * 2);
                        DataTemp = "";
                    }
                    else
                    {
                        // The count is EepPage-EepReserve, while DataTemp drops a full page,
                        // reserve included.
                        IndexHEX = FillZero(NumberToHex(EepPage - EepReserve), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp.Substring(EepReserve * 2, EepPage * 2 - EepReserve * 2);
                        DataTemp = DataTemp.Substring(EepPage * 2);
                    }
                }
                else
                {
                    // Later packets go to numP*EepPage+EepAddr with no reserve offset. The final
                    // short page sends whatever remains.
                    if (DataTemp.Length <= EepPage * 2)
                    {
                        IndexHEX = FillZero(NumberToHex(DataTemp.Length / 2), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr), 8);
                        WriteData = DataTemp;
                        DataTemp = "";
                    }
                    else
                    {
                        IndexHEX = FillZero(NumberToHex(EepPage), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr), 8);
                        WriteData = DataTemp.Substring(0, EepPage * 2);
                        DataTemp = DataTemp.Substring(EepPage * 2);
                    }
                }
                // numP advances before sending, so CurrentPackageNum reports the packet in flight,
                // starting at 1.
                numP++;
                CurrentPackageNum = numP;
                IndexHEX = LeftToRight(IndexHEX);
                DataPageHEX = LeftToRight(DataPageHEX);
                // Each packet ends with the page data as hex characters after the count and
                // address.
                if (DeviceType == 1)
                    data = MIDHEX + FCSHEX + "54" + IndexHEX + DataPageHEX + WriteData;
                else
                {
                    DIDHEX = FillZero(NumberToHex(DID), 8);
                    DIDHEX = LeftToRight(DIDHEX);
                    data = MIDHEX + FCSHEX + "5C" + DIDHEX + IndexHEX + DataPageHEX + WriteData;
                }

                #region 傳送封包/確認封包回應
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid)
                    return CancelSign;
                else
                    reV = SendData();
                if (isCancelVoid)
                    return CancelSign;
                //傳送封包/確認封包回應
                if (reV.Length > 0)
                {
                    // Any exception while parsing the acknowledgement, such as a reply too short
                    // for the Substring offsets, is reported through ErrorPackage.
                    try
                    {
                        if (CheckMID(MIDHEX, FCSHEX, "D4", reV))//確認資料區域MasterID是否符合
                        {
                            int DiNow = 0;
                            // A D4 acknowledgement carries the accepted byte count at characters
                            // 12–15. A count of zero is an error; a positive count becomes checkP
                            // for the next break test.
                            checkP = HexToNum(LeftToRight(reV.Substring(12, 4)));

                            if (checkP > 0)
                            {
                                DiNow = HexToNum(LeftToRight(reV.Substring(16, 8)));//該筆資料索引號碼
                            }
                            else
                                return ErrorPackage(reV);
                        }
                        else if (CheckMID(MIDHEX, FCSHEX, "DC", reV))//確認資料區域MasterID是否符合
                        {
                            int Rev_DID = 0;
                            int DiNow = 0;
                            Rev_DID = HexToNum(LeftToRight(reV.Substring(12, 8)));
                            checkP = HexToNum(LeftToRight(reV.Substring(20, 4)));

                            // A DC acknowledgement must also echo this DID at 12–19, with its
                            // count at 20–23.
                            if (checkP > 0 && Rev_DID == DID)
                            {
                                DiNow = HexToNum(LeftToRight(reV.Substring(24, 8)));//該筆資料索引號碼
                            }
                            else
                                return ErrorPackage(reV);
                        }
                        else
                            return ErrorPackage(reV);
                    }
                    catch
                    {
                        return ErrorPackage(reV);
                    }
                }
                else
                    return MasterLinkSign;
                #endregion


            }
            #endregion
            // Reached only through the break: after the image is used up, or after the device
            // acknowledged fewer bytes than the packet before.
            return SuccessSign;

        }
        #endregion

        #region 電子錄讀取
        /// <summary>
        /// Dumps EEPROM into FileP as raw bytes, asking for EepPage bytes per packet with command
        /// 52 (type 1) or 5A (others). Addresses run from 0 upward; EepAddr and EepReserve are not
        /// applied. Reading stops on a short or empty page, or once EepSize bytes are held.
        /// </summary>
        public int EepRead(string FileP)
        {
            #region InitialParameter
            int EepSize;
            int EepAddr;

            int FlashSize;
            int FlashAddr;
            int EepPage;
            int FlashPage;
            int EepReserve;

            string FCSHEX;
            string MIDHEX;
            string IndexHEX;
            string DIDHEX;
            string DataPageHEX;
            string EEPROMDATA;
            #endregion
            // Here InitData runs before the MID and device checks. FileP is not checked for
            // existence because it is the output.
            if (LockStatus.ToString() != "0") return LockSign;

            InitData();

            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (DeviceType != 1 && DID == 0) return DidNotFoundSign;

            #region 參數

            EepSize = 0;//電子錄大小
            EepAddr = 0;//電子錄位址
            FlashSize = 0;//快閃儲存體大小
            FlashAddr = 0;//快閃儲存體位址
            EepPage = 0;//電子錄每筆寫入資料數
            FlashPage = 0;//快閃儲存體分頁大小
            EepReserve = 0;//電子錄保留大小

            FCSHEX = "00";
            MIDHEX = "00000000";
            IndexHEX = "0000";
            DataPageHEX = "00000000";
            EEPROMDATA = "";


            #endregion

            #region 設定讀入資訊

            try
            {
                XMLSetting(ConfigFilePath + @"DeviceInfoAll.xml",
                    ref FlashSize, ref FlashAddr, ref FlashPage,
                    ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            if (EepSize <= 0) return NoDeviceTypeSign;

            #endregion

            #region 設定須送出資料

            FCS++;
            if (FCS > 255)
                FCS = 0;
            FCSHEX = NumberToHex(FCS).ToUpper();
            MIDHEX = FillZero(NumberToHex(MID).ToUpper(), 8);

            IndexHEX = "0000";
            DataPageHEX = "00000000";
            // The total is not known in advance, so MaxPackageNum is set to UnknownPackageNum.
            MaxPackageNum = UnknownPackageNum;

            #endregion
            #region 迴圈開始將資料送出
            int numP = 0;
            int reNumP = 1;
            string reV = " ";
            int ImgP = EepPage;
            // Continues while the last reply had data and its count covers the requested page. The
            // size check just inside the loop ends it once EepSize bytes are collected.
            while (reV != null && reV.Length > 0 && (ImgP >= HexToNum(LeftToRight(IndexHEX))))//判斷是否可有下一筆
            {
                //判斷並跳出迴圈
                if (EEPROMDATA.Length >= EepSize * 2)
                    break;
                //設定封包
                FCS++;
                if (FCS > 255)
                    FCS = 0;
                FCSHEX = NumberToHex(FCS).ToUpper();
                IndexHEX = FillZero(NumberToHex(EepPage), 4);
                // Addresses step by whole pages from 0; EepPage 32 gives 0, 32, 64. numP and
                // CurrentPackageNum advance before the check below, so a break there still raises
                // the count.
                DataPageHEX = FillZero(NumberToHex(numP * EepPage), 8);
                numP++;
                CurrentPackageNum = numP;
                // Compares the last reply's count with EepPage before IndexHEX is converted for
                // the wire. This ends the read once a short page has arrived.
                if (ImgP < HexToNum(IndexHEX))
                    break;
                IndexHEX = LeftToRight(IndexHEX);
                DataPageHEX = LeftToRight(DataPageHEX);
                if (DeviceType == 1)
                    data = MIDHEX + FCSHEX + "52" + IndexHEX + DataPageHEX;
                else
                {
                    DIDHEX = FillZero(NumberToHex(DID), 8);
                    DIDHEX = LeftToRight(DIDHEX);
                    data = MIDHEX + FCSHEX + "5A" + DIDHEX + IndexHEX + DataPageHEX;
                }

                #region 傳送封包/確認封包回應
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid)
                    return CancelSign;
                else
                    reV = SendData();
                if (isCancelVoid)
                    return CancelSign;
                if (reV.Length > 0)
                {
                    // D2 and DA replies are parsed like the flash replies: the count sits at 12 or
                    // 20 and the data starts at 24 or 32. The DA form must also echo this DID.
                    if (CheckMID(MIDHEX, FCSHEX, "D2", reV))//確認資料區域MasterID是否符合
                    {
                        ImgP = HexToNum(LeftToRight(reV.Substring(12, 4)));

                        if (ImgP > 0)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(16, 8)));//該筆資料索引號碼
                            reV = reV.Substring(24);//實際需求資料
                            EEPROMDATA += reV;
                        }
                    }
                    else if (CheckMID(MIDHEX, FCSHEX, "DA", reV))//確認資料區域MasterID是否符合
                    {
                        int Rev_DID = 0;
                        Rev_DID = HexToNum(LeftToRight(reV.Substring(12, 8)));
                        ImgP = HexToNum(LeftToRight(reV.Substring(20, 4)));
                        if (ImgP > 0 && Rev_DID == DID)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(24, 8)));//該筆資料索引號碼
                            reV = reV.Substring(32);//實際需求資料
                            EEPROMDATA += reV;
                        }
                    }
                    else
                        return ErrorPackage(reV);
                }
                else
                    return MasterLinkSign;
                #endregion
            }
            #endregion
            // Read-back past EepSize bytes is dropped. File.WriteAllBytes then creates FileP or
            // replaces its contents.
            if (EEPROMDATA.Length > EepSize * 2) EEPROMDATA = EEPROMDATA.Substring(0, EepSize * 2);
            //輸出HEX檔
            File.WriteAllBytes(FileP, HexStringToByteArray(EEPROMDATA));
            return SuccessSign;
        }
        #endregion

        #region 電子錄校驗
        /// <summary>
        /// Reads EEPROM back with the same 52/5A requests as EepRead and compares it with FileP.
        /// The first EepReserve bytes are ignored on both sides.
        /// </summary>
        public int EepVerify(string FileP)
        {
            int EepSize;
            int EepAddr;

            int FlashSize;
            int FlashAddr;
            int EepPage;
            int FlashPage;
            int EepReserve;

            string FCSHEX;
            string MIDHEX;
            string IndexHEX;
            string DIDHEX;
            string DataPageHEX;
            string DataTemp;
            string MergeData;

            byte[] Auth;
            HexToBin AUTH;

            if (LockStatus.ToString() != "0") return LockSign;

            InitData();

            // In this method the file check comes after InitData.
            if (!File.Exists(FileP)) return FileExistSign;
            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (DeviceType != 1 && DID == 0) return DidNotFoundSign;

            #region 參數

            EepSize = 0;//電子錄大小
            EepAddr = 0;//電子錄位址
            FlashSize = 0;//快閃儲存體大小
            FlashAddr = 0;//快閃儲存體位址
            EepPage = 0;//電子錄每筆寫入資料數
            FlashPage = 0;//快閃儲存體分頁大小
            EepReserve = 0;//電子錄保留大小

            FCSHEX = "00";
            MIDHEX = "00000000";
            IndexHEX = "0000";
            DataPageHEX = "00000000";
            DataTemp = "";
            MergeData = "";

            Auth = new byte[1];
            AUTH = new HexToBin();

            #endregion

            #region 設定讀入資訊

            try
            {
                XMLSetting(ConfigFilePath + @"DeviceInfoAll.xml",
                    ref FlashSize, ref FlashAddr, ref FlashPage,
                    ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            if (EepSize <= 0) return NoDeviceTypeSign;

            #region 判斷副檔名
            Auth = new byte[EepSize];

            #region 副檔名為hex
            string FN_Type = FileP.Substring(FileP.LastIndexOf("."));
            if (FN_Type.ToLower() == ".hex")
            {
                AUTH.ConvertHexToBin(FileP, ref Auth);
                DataTemp = ByteArrayToHexString(Auth);
            }
            else
                DataTemp = ByteArrayToHexString(File.ReadAllBytes(FileP));
            #endregion 副檔名為hex

            if (DataTemp.Length > EepSize * 2) DataTemp = DataTemp.Substring(0, EepSize * 2);
            // Drops the reserve from the file image; EepReserve 4 removes the first 8 hex
            // characters. An image no longer than the reserve leaves nothing, which returns
            // FileExistSign below.
            if (DataTemp.Length > EepReserve * 2) DataTemp = DataTemp.Substring(EepReserve * 2);
            else DataTemp = "";
            #endregion

            if (DataTemp.Length <= 0) return FileExistSign;
            #endregion

            #region 設定須送出資料

            FCS++;
            if (FCS > 255)
                FCS = 0;
            FCSHEX = NumberToHex(FCS).ToUpper();
            MIDHEX = FillZero(NumberToHex(MID).ToUpper(), 8);

            IndexHEX = "0000";
            DataPageHEX = "00000000";

            // MaxPackageNum is based on the image after the reserve is removed.
            int TotalNum = System.Convert.ToInt32(DataTemp.Length / 2);
            if (TotalNum % EepPage == 0) MaxPackageNum = System.Convert.ToInt32(TotalNum / EepPage);
            else MaxPackageNum = System.Convert.ToInt32(TotalNum / EepPage) + 1;

            int numP = 0;
            int reNumP = 1;
            string reV = " ";
            int ImgP = EepPage;

            // Keeps reading while all of these hold: the replies carry data, each reply returned a
            // full page, and the collected hex is shorter than both the trimmed image and
            // EepSize*2. The collected hex still includes the reserve bytes at this point.
            while (reV != null && reV.Length > 0 && MergeData.Length < DataTemp.Length && MergeData.Length < EepSize * 2 && ImgP >= EepPage)//判斷是否可有下一筆
            {
                //設定封包
                FCS++;
                if (FCS > 255)
                    FCS = 0;
                FCSHEX = NumberToHex(FCS).ToUpper();
                IndexHEX = FillZero(NumberToHex(EepPage), 4);
                // Reads start at address 0 without EepAddr, so the reserve bytes arrive first and
                // are stripped after the loop.
                DataPageHEX = FillZero(NumberToHex(numP * EepPage), 8);
                numP++;
                CurrentPackageNum = numP;
                IndexHEX = LeftToRight(IndexHEX);
                DataPageHEX = LeftToRight(DataPageHEX);
                if (DeviceType == 1)
                    data = MIDHEX + FCSHEX + "52" + IndexHEX + DataPageHEX;
                else
                {
                    DIDHEX = FillZero(NumberToHex(DID), 8);
                    DIDHEX = LeftToRight(DIDHEX);
                    data = MIDHEX + FCSHEX + "5A" + DIDHEX + IndexHEX + DataPageHEX;
                }

                #region 傳送封包/確認封包回應
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid)
                    return CancelSign;
                else
                    reV = SendData();
                if (isCancelVoid)
                    return CancelSign;
                if (reV.Length > 0)
                {
                    if (CheckMID(MIDHEX, FCSHEX, "D2", reV))//確認資料區域MasterID是否符合
                    {
                        ImgP = HexToNum(LeftToRight(reV.Substring(12, 4)));

                        if (ImgP > 0)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(16, 8)));//該筆資料索引號碼
                            reV = reV.Substring(24);//實際需求資料
                            MergeData += reV;
                        }
                    }
                    else if (CheckMID(MIDHEX, FCSHEX, "DA", reV))//確認資料區域MasterID是否符合
                    {
                        int Rev_DID = 0;
                        Rev_DID = HexToNum(LeftToRight(reV.Substring(12, 8)));
                        ImgP = HexToNum(LeftToRight(reV.Substring(20, 4)));

                        if (ImgP > 0 && Rev_DID == DID)
                        {
                            reNumP = HexToNum(LeftToRight(reV.Substring(24, 8)));//該筆資料索引號碼
                            reV = reV.Substring(32);//實際需求資料
                            MergeData += reV;
                        }
                    }
                    else
                        return ErrorPackage(reV);
                }
                else
                    return MasterLinkSign;


                #endregion

            }

            // The order matters: cap at EepSize, drop the reserve from the front, then cut to the
            // image length so both strings cover the same bytes.
            if (MergeData.Length > EepSize * 2) MergeData = MergeData.Substring(0, EepSize * 2);
            MergeData = MergeData.Substring(EepReserve * 2);
            if (MergeData.Length > DataTemp.Length) MergeData = MergeData.Substring(0, DataTemp.Length);
            // Success needs every compared hex digit to match, ignoring case; otherwise VerifySign
            // is returned.
            if (DataTemp.ToLower() == MergeData.ToLower())
                return SuccessSign;

            return VerifySign;
            #endregion
        }
        #endregion

        #region 配置設定值
        /// <summary>
        /// 依DeviceType取出電子錄配置
        /// </summary>
        private void XMLEeprom(string XMLPATH, ref int EepSize, ref int EepAddr, ref int EepPage, ref int EepReserve)
        {
            // Loads the XML file and takes the EEPROM settings from the first child of the
            // DeviceType root whose Number attribute equals the current DeviceType. A missing
            // root, a root with no children, or no matching child each throws. Callers turn any
            // exception from here into XmlConfigSign.
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(XMLPATH);

            System.Xml.XmlNode xn = null;
            System.Xml.XmlNodeList xnl = null;

            xn = xmlDoc.SelectSingleNode("DeviceType");
            if (xn == null || xn.ChildNodes.Count == 0)
                throw new Exception("");

            xnl = xn.ChildNodes;
            bool XR = false;
            string NumberString = "";

            for (int X = 0; X < xnl.Count; X++)
            {
                System.Xml.XmlNode _xn = xnl[X];
                // Number is read from each child until one matches. A child without that
                // attribute, or without attributes at all, throws before any later child is
                // reached.
                NumberString = _xn.Attributes["Number"].Value;

                // Convert.ToInt32 throws on a non-numeric Number, and the same holds for the four
                // EEPROM attributes read below.
                if (Convert.ToInt32(NumberString) == DeviceType)
                {
                    XR = true;

                    NumberString = _xn.Attributes["EepSize"].Value;
                    EepSize = Convert.ToInt32(NumberString);
                    NumberString = _xn.Attributes["EepAddr"].Value;
                    EepAddr = Convert.ToInt32(NumberString);
                    NumberString = _xn.Attributes["EepPage"].Value;
                    EepPage = Convert.ToInt32(NumberString);
                    NumberString = _xn.Attributes["EepReserve"].Value;
                    EepReserve = Convert.ToInt32(NumberString);
                    // The first matching child wins; later children with the same Number are never
                    // read.
                    break;
                }
            }

            if (!XR)
                throw new Exception("");
        }
        #endregion
        #region 電子錄、快閃儲存體燒錄
        /// <summary>
        /// Writes the hex string EepromDATA to EEPROM using only the settings from XMLEeprom, with
        /// command 54 (type 1) or 5C (others). The first EepReserve bytes of the string are
        /// skipped, and every later page is shifted by EepReserve rather than realigned to EepPage
        /// as in EepWrite.
        /// </summary>
        public int CfgWrite()
        {
            int EepSize;
            int EepAddr;
            int EepPage;
            int EepReserve;

            string FCSHEX;
            string MIDHEX;
            string IndexHEX;
            string DIDHEX;
            string DataPageHEX;
            string DataTemp;
            string WriteData;
            string reV;


            if (LockStatus.ToString() != "0") return LockSign;
            // EepromDATA must already hold hex text. It is checked before InitData runs.
            if (EepromDATA.Length <= 0) return EepromSign;
            if (MID == 0) return NoMasterID;
            if (DeviceType == 0) return NoDeviceTypeSign;
            if (DeviceType != 1 && DID == 0) return DidNotFoundSign;

            InitData();

            //電子錄
            EepSize = 0;//電子錄大小
            EepAddr = 0;//電子錄位址
            EepPage = 0;//程式實際每筆寫入資料數
            EepReserve = 0;//電子錄保留大小


            #region 設定讀入資訊
            try
            {
                XMLEeprom(ConfigFilePath + @"DeviceInfoAll.xml",
                    ref EepSize, ref EepAddr, ref EepPage, ref EepReserve);
            }
            catch
            {
                return XmlConfigSign;
            }

            FCS++;
            if (FCS > 255)
                FCS = 0;
            FCSHEX = NumberToHex(FCS).ToUpper();
            MIDHEX = FillZero(NumberToHex(MID).ToUpper(), 8);

            IndexHEX = "0000";
            WriteData = "";
            DIDHEX = "00000000";

            // DIDHEX is built once here because DID is not reassigned in this method. Type 1
            // packets never use it.
            DIDHEX = FillZero(NumberToHex(DID), 8);
            DIDHEX = LeftToRight(DIDHEX);
            DataPageHEX = "00000000";

            DataTemp = "";
            DataTemp = EepromDATA;
            // The string is capped at EepSize*2 hex characters, that is EepSize bytes.
            if (DataTemp.Length > EepSize * 2) DataTemp = DataTemp.Substring(0, EepSize * 2);

            int MaxNum = System.Convert.ToInt32(DataTemp.Length / 2);
            if (MaxNum % EepPage == 0) MaxPackageNum = System.Convert.ToInt32(MaxNum / EepPage);
            else MaxPackageNum = System.Convert.ToInt32(MaxNum / EepPage) + 1;
            #endregion
            #region 迴圈開始將資料送出
            //電子錄
            int numP = 0;
            // checkP starts at the package count and is then replaced by each acknowledged byte
            // count.
            int checkP = MaxPackageNum;
            // Ends when the data runs out, or when an acknowledged count falls below the count of
            // the packet before it.
            while (DataTemp.Length > 0 && checkP >= HexToNum(LeftToRight(IndexHEX)))//判斷是否可有下一筆
            {
                //設定封包
                FCS++;
                if (FCS > 255)
                    FCS = 0;
                FCSHEX = NumberToHex(FCS).ToUpper();
                if (numP == 0)
                {
                    // Take EepPage 16, EepReserve 4, EepAddr 0 and 40 bytes: 16 bytes (4–19) go to
                    // address 4, 16 bytes (20–35) to 20, then 4 bytes (36–39) to 36. A string of
                    // at most EepReserve+EepPage bytes goes out whole in this first packet.
                    if (DataTemp.Length <= EepReserve * 2 + EepPage * 2)
                    {
                        IndexHEX = FillZero(NumberToHex(DataTemp.Substring(EepReserve * 2).Length / 2), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp.Substring(EepReserve * 2);
                        DataTemp = "";
                    }
                    else
                    {
                        IndexHEX = FillZero(NumberToHex(EepPage), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp.Substring(EepReserve * 2, EepPage * 2);
                        // DataTemp drops the reserve and the first full page together, so the next
                        // packet starts at byte EepReserve+EepPage.
                        DataTemp = DataTemp.Substring(EepReserve * 2 + EepPage * 2);
                    }
                }
                else
                {
                    if (DataTemp.Length <= EepPage * 2)
                    {
                        IndexHEX = FillZero(NumberToHex(DataTemp.Length / 2), 4);
                        // Later addresses add EepReserve so each page continues right after the
                        // one before.
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp;
                        DataTemp = "";
                    }
                    else
                    {
                        IndexHEX = FillZero(NumberToHex(EepPage), 4);
                        DataPageHEX = FillZero(NumberToHex((numP * EepPage) + EepAddr + EepReserve), 8);
                        WriteData = DataTemp.Substring(0, EepPage * 2);
                        DataTemp = DataTemp.Substring(EepPage * 2);
                    }
                }
                numP++;
                CurrentPackageNum = numP;
                IndexHEX = LeftToRight(IndexHEX);
                DataPageHEX = LeftToRight(DataPageHEX);
                if (DeviceType == 1)
                    data = MIDHEX + FCSHEX + "54" + IndexHEX + DataPageHEX + WriteData;
                else
                {
                    // Non-type-1 packets insert the DIDHEX built before the loop.
                    data = MIDHEX + FCSHEX + "5C" + DIDHEX + IndexHEX + DataPageHEX + WriteData;
                }

                #region 傳送封包/確認封包回應
                key = MID.ToString() + "_" + FCS.ToString();
                if (isCancelVoid)
                    return CancelSign;
                else
                    reV = SendData();
                if (isCancelVoid)
                    return CancelSign;
                //傳送封包/確認封包回應
                if (reV.Length > 0)
                {
                    try
                    {
                        // The D4 count at 12–15 must be positive and becomes checkP for the next
                        // loop test.
                        if (CheckMID(MIDHEX, FCSHEX, "D4", reV))//確認資料區域MasterID是否符合
                        {
                            int DiNow = 0;
                            checkP = HexToNum(LeftToRight(reV.Substring(12, 4)));

                            if (checkP > 0)
                            {
                                DiNow = HexToNum(LeftToRight(reV.Substring(16, 8)));//該筆資料索引號碼
                            }
                            else
                                return ErrorPackage(reV);
                        }
                        else if (CheckMID(MIDHEX, FCSHEX, "DC", reV))//確認資料區域MasterID是否符合
                        {
                            int DiNow = 0;
                            // The DC count is read at 20–23. This branch only checks that it is
                            // positive.
                            checkP = HexToNum(LeftToRight(reV.Substring(20, 4)));

                            if (checkP > 0)
                            {
                                DiNow = HexToNum(LeftToRight(reV.Substring(24)));//該筆資料索引號碼
                            }
                            else
                                return ErrorPackage(reV);
                        }
                        else
                            return ErrorPackage(reV);

                    }
                    catch
                    {
                        // Parse failures become ErrorPackage codes, as in EepWrite.
                        return ErrorPackage(reV);
                    }
                }
                else
                    return MasterLinkSign;

                #endregion


            }

            #endregion

            // Reached once the data is used up, or once an acknowledged count falls below the
            // previous packet's count.
            return SuccessSign;
        }

        #endregion
        #endregion 實際使用可參考
    }
}

/*
 * Reads an Intel HEX text file and turns its data records into one flat byte image, with gaps
 * filled by BlankFill. Each conversion makes two passes over the file bytes, stopping before the
 * ":00000001FF" end record. The first pass checks each record's checksum and type and works out
 * the image length from data-record byte counts and the extended address bases. The second pass
 * fills a buffer with BlankFill and writes each data byte at its base-adjusted position.
 * ConvertHexToBin starts the image at the first address the file gives, while ConvertFile indexes
 * it from absolute address 0. Both store their result code in InfoReturn with a matching message
 * in InfoString, and set BinLength once the first pass succeeds.
 */
using System;
using System.IO;

namespace TORVITRO
{
    #region Hex轉Bin類

    public class HexToBin
    {
        private API api = new API();
        /// <summary>
        /// Byte value written to every image position that no data record covers; the constructor
        /// sets it to 0xFF.
        /// </summary>
        short BlankFill;
        /// <summary>
        /// Image length in bytes worked out by the latest conversion whose first pass ended without
        /// error.
        /// </summary>
        long BinLength;
        /// <summary>
        /// Holds -1 until a conversion finishes, then the same code that conversion returned.
        /// </summary>
        long InfoReturn = -1;
        /// <summary>
        /// Message matching InfoReturn, taken from the code table at the end of each conversion.
        /// </summary>
        string InfoString = "";

        public HexToBin()
        {
            BlankFill = (short)0xff;
            BinLength = 0;
        }

        /// <summary>
        /// Turns two ASCII hex digits, high digit first, into one byte, accepting 0-9, a-f and A-F;
        /// 'A' and '5' give 10 and 5, so (10 &lt;&lt; 4) + 5 = 0xA5. A digit outside those ranges
        /// returns false with pByte left at 0, and callers in this class ignore the result, so such
        /// a pair reads as 0.
        /// </summary>
        private bool CharToByte(byte[] pChar, out byte pByte)
        {
            byte high = pChar[0];
            byte low = pChar[1];
            pByte = 0;
            if (low >= '0' && low <= '9')
                low -= 0x30;
            else if (low >= 'a' && low <= 'f')
                low = (byte)(low - ('a' - 10));
            else if (low >= 'A' && low <= 'F')
                low = (byte)(low - ('A' - 10));
            else
                return false;

            if (high >= '0' && high <= '9')
                high -= 0x30;
            else if (high >= 'a' && high <= 'f')
                high = (byte)(high - ('a' - 10));
            else if (high >= 'A' && high <= 'F')
                high = (byte)(high - ('A' - 10));
            else
                return false;
            pByte = (byte)((high << 4) + low);
            return true;
        }

        #region 函數名稱：  ConvertHexToBin

        /// <summary>
        /// Builds the image from the first address the file gives, so data based at 0x08000000 puts
        /// that address at index 0. Codes: 0 success, 1 unreadable file, 2 missing or leading end
        /// marker, 3 checksum mismatch, 4 unexpected record type, 6 non-empty dbuf shorter than the
        /// image. dbuf is replaced through ref rather than filled.
        /// </summary>
        public int ConvertHexToBin(string sfile, ref byte[] dbuf)
        {
            long i;
            string HexString = "";
            byte[] HexBytes = new byte[0];//存儲Hex文件字節結果
            byte[] c = new byte[2];
            long upbase = 0;
            long lowbase = 0;
            long fullbase = 0;
            long xfullbase = 0;
            bool ifulu1 = false;
            bool ifulu = false;
            long minaddr = 0;
            long lu;
            byte ltemp = 0;
            byte lc, hbc, lbc, rc, rlc, rhc, rlc1;
            long rl, rh;

            long endAddr, fromAddr, testaddr;
            int GetFromAddr = 0;
            int returnValue = 0;
            try
            {
                // The text is searched for the end marker while the bytes are walked record by
                // record, and the string index is used directly as a byte offset, which lines up
                // only while each character of the file is one byte.
                HexBytes = File.ReadAllBytes(sfile);
                HexString = File.ReadAllText(sfile);
            }
            catch
            {
                // On a read failure HexString stays empty, so the search below finds nothing and
                // neither pass runs.
                returnValue = 1;
            }

            // Looks for the end-of-file record. Code 2 is set when it sits at position 0 or is
            // absent from a file that was read. When it is absent, IndexOf gives -1, endAddr ends
            // at -2, and neither pass runs.
            endAddr = HexString.IndexOf(":00000001FF");
            if (endAddr == 0 || (endAddr < 0 && returnValue == 0))
                returnValue = 2;

            endAddr--;
            // fromAddr becomes the address carried by the first record that has one, whether data,
            // base or start address; GetFromAddr marks that it has been taken.
            fromAddr = 0;
            testaddr = 0;   //Can be get file address
            // First pass: validates records and sizes the image without writing anything. The loop
            // bound falls before the end record's colon, so that record is never parsed; reaching
            // it would hit the type-1 case and set code 4.
            for (i = 0; i < endAddr; )
            {
                if (returnValue > 0)
                    break;

                // Characters between records, such as line endings, are stepped over one at a time
                // until the next colon.
                if (HexBytes[i] == ':')
                {
                    // After the colon come two digits of byte count, four of address, two of type,
                    // then the data bytes and a checksum byte; ":10123000..." gives lc = 16 and lu
                    // = 0x1230.
                    c[0] = HexBytes[i + 1];
                    c[1] = HexBytes[i + 2];
                    CharToByte(c, out lc);
                    c[0] = HexBytes[i + 3];
                    c[1] = HexBytes[i + 4];
                    CharToByte(c, out hbc);
                    c[0] = HexBytes[i + 5];
                    c[1] = HexBytes[i + 6];
                    CharToByte(c, out lbc);
                    lu = Convert.ToInt64(((hbc << 8) + lbc));
                    // Adds count, both address bytes, type, each data byte and the checksum, lc +
                    // 5 bytes in all, in a byte that wraps at 256. A well-formed record totals 0:
                    // ":00000001FF" gives 0x01 + 0xFF = 0x100, which wraps to 0.
                    rc = 0;
                    for (long k = 0; k < lc + 5; k++)
                    {
                        c[0] = HexBytes[i + 1 + k * 2];
                        c[1] = HexBytes[i + 2 + k * 2];
                        CharToByte(c, out rlc1);
                        rc += rlc1;
                    }
                    // The record is still processed after a mismatch; the check at the top of the
                    // loop ends the pass before the next record.
                    if (rc != 0)
                        returnValue = 3;
                    // Only the second digit of the type field, at offset 8, picks the record type.
                    switch ((char)HexBytes[i + 8])
                    {
                        // While no base has gone down, minaddr keeps the highest 16-bit address
                        // under the current base, ltemp that record's count, and testaddr gains
                        // each count. Base 0x08000000 with 16-byte records at 0x0000 and 0x0010
                        // leaves minaddr 0x10, ltemp 16, testaddr 0x08000020.
                        case '0':
                            {
                                if (GetFromAddr == 0)
                                {
                                    GetFromAddr = 1;
                                    fromAddr = lu;
                                }

                                if (!ifulu1 && !ifulu)
                                {
                                    if (lu >= minaddr)
                                    {
                                        minaddr = lu;
                                        ltemp = lc;
                                    }

                                    testaddr += lc;
                                }
                            }
                            break;
                        // Any type-1 record met before the end marker counts as a bad label, code
                        // 4.
                        case '1':
                            returnValue = 4;
                            break;
                        // Extended segment address: the two data bytes times 16 become fullbase,
                        // so 0x1000 gives 0x10000. A base at or above the current one is taken and
                        // minaddr reset; a lower one leaves fullbase alone and sets ifulu1, so
                        // data records stop counting until a base that isn't lower arrives.
                        case '2':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            if (fullbase <= Convert.ToInt64(((hbc << 8) + lbc)) << 4)
                            {
                                fullbase = Convert.ToInt64(((hbc << 8) + lbc)) << 4;
                                ifulu1 = false;
                                minaddr = 0;
                            }
                            else
                                ifulu1 = true;
                            if (GetFromAddr == 0)
                            {
                                GetFromAddr = 1;
                                fromAddr = fullbase;
                            }
                            // testaddr restarts at fullbase, so the running count is the current
                            // base plus the bytes seen since it.
                            testaddr = fullbase;
                            break;

                        // Extended linear address: the two data bytes shifted left 16 become
                        // xfullbase, so 0x0800 gives 0x08000000, under the same take-or-flag rule
                        // as type 2 but with ifulu.
                        case '4':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            if (xfullbase <= Convert.ToInt64(((hbc << 8) + lbc) << 16))
                            {
                                xfullbase = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                                ifulu = false;
                                minaddr = 0;
                            }
                            else
                                ifulu = true;
                            if (GetFromAddr == 0)
                            {
                                GetFromAddr = 1;
                                fromAddr = xfullbase;
                            }
                            testaddr = xfullbase;
                            break;

                        // Start segment address: the four data bytes form rl, which is used only
                        // as fromAddr when no earlier record set it.
                        case '3':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            c[0] = HexBytes[i + 13];
                            c[1] = HexBytes[i + 14];
                            CharToByte(c, out rhc);
                            c[0] = HexBytes[i + 15];
                            c[1] = HexBytes[i + 16];
                            CharToByte(c, out rlc);
                            rl = Convert.ToInt64((hbc << 24) + (lbc << 16) + (rhc << 8) + rlc);
                            if (GetFromAddr == 0)
                            {
                                GetFromAddr = 1;
                                fromAddr = rl;
                            }
                            break;

                        // Start linear address: only its first two data bytes are read, shifted
                        // left 16, and used only as fromAddr when no earlier record set it.
                        case '5':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            rh = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                            if (GetFromAddr == 0)
                            {
                                GetFromAddr = 1;
                                fromAddr = rh;
                            }
                            break;

                        default:
                            returnValue = 4;
                            break;
                    }
                    // Skips the whole record: colon, count, address, type and checksum take 11
                    // characters and each data byte 2, so lc = 16 advances 43, landing on the line
                    // ending after the checksum.
                    i += lc * 2 + 11;
                }
                else
                {
                    i++;
                }
            }

            if (returnValue == 0)
            {
                // minaddr + ltemp plus the bases is the end of the highest data record under the
                // last base, taken when it exceeds the running count.
                minaddr += ltemp + fullbase + xfullbase;
                // The larger of the two estimates wins; in the example above both are 0x08000020.
                if (minaddr >= testaddr)
                    testaddr = minaddr;
                // Makes the length relative to fromAddr: 0x08000020 − 0x08000000 = 32 bytes.
                testaddr -= fromAddr;
                BinLength = testaddr;
                if (sfile == null && dbuf == null)
                {
                    returnValue = 8;
                }
                byte[] tempfilebuf;
                // Preset to BlankFill so gaps between records read as 0xFF.
                tempfilebuf = new byte[testaddr];
                for (i = 0; i < testaddr; i++)
                {
                    tempfilebuf[i] = (byte)BlankFill;
                }
                // The bases are cleared so the second pass rebuilds them in file order.
                fullbase = 0;
                xfullbase = 0;
                // Second pass: checksums aren't rechecked, and base records are taken as they
                // come, without the lower-base rule of the first pass.
                for (i = 0; i < endAddr; )
                {
                    if (returnValue > 0)
                        break;

                    if (HexBytes[i] == ':')
                    {
                        c[0] = HexBytes[i + 1];
                        c[1] = HexBytes[i + 2];
                        CharToByte(c, out lc);
                        c[0] = HexBytes[i + 3];
                        c[1] = HexBytes[i + 4];
                        CharToByte(c, out hbc);
                        c[0] = HexBytes[i + 5];
                        c[1] = HexBytes[i + 6];
                        CharToByte(c, out lbc);
                        lu = Convert.ToInt64(((hbc << 8) + lbc));
                        switch ((char)HexBytes[i + 8])
                        {
                            case '0':
                                {
                                    // In the example, the record at 0x0010 lands at 0x10 +
                                    // 0x08000000 − 0x08000000 = 16 and fills bytes 16 to 31.
                                    lu = lu + fullbase + xfullbase - fromAddr;
                                    for (long k = 0; k < lc; k++)
                                    {
                                        c[0] = HexBytes[i + 9 + k * 2];
                                        c[1] = HexBytes[i + 10 + k * 2];
                                        CharToByte(c, out rlc);
                                        tempfilebuf[lu + k] = rlc;
                                    }
                                }
                                break;
                            case '1':
                                returnValue = 4;
                                break;
                            case '2':
                                c[0] = HexBytes[i + 9];
                                c[1] = HexBytes[i + 10];
                                CharToByte(c, out hbc);
                                c[0] = HexBytes[i + 11];
                                c[1] = HexBytes[i + 12];
                                CharToByte(c, out lbc);
                                fullbase = Convert.ToInt64(((hbc << 8) + lbc)) << 4;
                                break;
                            case '4':
                                c[0] = HexBytes[i + 9];
                                c[1] = HexBytes[i + 10];
                                CharToByte(c, out hbc);
                                c[0] = HexBytes[i + 11];
                                c[1] = HexBytes[i + 12];
                                CharToByte(c, out lbc);
                                xfullbase = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                                break;
                            case '3':
                            case '5':
                                break;
                            default:
                                returnValue = 4;
                                break;
                        }
                        i += lc * 2 + 11;
                    }
                    else
                    {
                        i++;
                    }
                }

                // An empty dbuf asks for the whole image, and a non-empty one is cut to the
                // smaller of its length and the image. A new array is assigned through ref, so the
                // caller's original array is never written. A 16-byte dbuf with a 32-byte image
                // returns a new 16-byte array of the first 16 bytes.
                if (dbuf != null)
                {
                    long length;
                    if (dbuf.Length == 0)
                        length = testaddr;
                    else
                        length = dbuf.Length > testaddr ? testaddr : dbuf.Length;
                    dbuf = new byte[length];
                    for (i = 0; i < length; i++)
                    {
                        dbuf[i] = tempfilebuf[i];
                    }
                }
            }

            // A shorter dbuf yields code 6 even though its bytes were copied; this check runs
            // whatever the earlier code was, so it can replace an earlier error code.
            if (dbuf != null && dbuf.Length != 0)
            {
                if (dbuf.Length < testaddr)
                    returnValue = 6;
            }
            // Maps the final code to InfoString; ConvertFile uses the same table.
            switch (returnValue)
            {
                case 0:
                    InfoString = "Success.";
                    break;
                case 1:
                    InfoString = "Open hex file error.";
                    break;
                case 2:
                    InfoString = "Hex file eof error.";
                    break;
                case 3:
                    InfoString = "Hex file checksum error.";
                    break;
                case 4:
                    InfoString = "Hex file wrong label.";
                    break;
                case 5:
                    InfoString = "Write Dest file error.";
                    break;
                case 6:
                    InfoString = "Dest buffer overflow.";
                    break;
                case 7:
                    InfoString = "Length parameter can not be NULL";
                    break;
                case 8:
                    InfoString = "Get bin length Success.";
                    break;
                default:
                    InfoString = "Unknow error.";
                    break;
            }
            InfoReturn = returnValue;
            return returnValue;
        }
        #endregion 函數名稱：  ConvertHexToBin

        #region 函數名稱：  ConvertFile

        /// <summary>
        /// Same two-pass parse, but the image is indexed from absolute address 0, so bytes below
        /// the first data address are BlankFill. A file based at 0x08000000 with 32 data bytes
        /// gives an image of 0x08000020 bytes. The result goes into the caller's own dbuf, and an
        /// empty dbuf returns code 7.
        /// </summary>
        public int ConvertFile(string sfile, ref byte[] dbuf)
        {
            long i;
            string HexString = "";
            byte[] HexBytes = new byte[0];//存儲Hex文件字節結果
            byte[] c = new byte[2];
            long upbase = 0;
            long lowbase = 0;
            long fullbase = 0;
            long xfullbase = 0;
            bool ifulu1 = false;
            bool ifulu = false;
            long minaddr = 0;
            long lu;
            byte ltemp = 0;
            byte lc, hbc, lbc, rc, rlc, rhc, rlc1;
            long rl, rh;

            long endAddr, testaddr;
            int returnValue = 0;
            try
            {
                HexBytes = File.ReadAllBytes(sfile);
                HexString = File.ReadAllText(sfile);
            }
            catch
            {
                returnValue = 1;
            }

            // Only a marker at position 0 gives code 2 here. An absent marker leaves the code at
            // 0, so neither pass reads a record and the result is a zero-length image reported as
            // success.
            endAddr = HexString.IndexOf(":00000001FF");
            if (endAddr == 0)
                returnValue = 2;

            endAddr--;
            testaddr = 0;   //Can be get file address

            for (i = 0; i < endAddr; )
            {
                if (returnValue > 0)
                    break;

                if (HexBytes[i] == ':')
                {
                    c[0] = HexBytes[i + 1];
                    c[1] = HexBytes[i + 2];
                    CharToByte(c, out lc);
                    c[0] = HexBytes[i + 3];
                    c[1] = HexBytes[i + 4];
                    CharToByte(c, out hbc);
                    c[0] = HexBytes[i + 5];
                    c[1] = HexBytes[i + 6];
                    CharToByte(c, out lbc);
                    lu = Convert.ToInt64(((hbc << 8) + lbc));
                    rc = 0;
                    for (long k = 0; k < lc + 5; k++)
                    {
                        c[0] = HexBytes[i + 1 + k * 2];
                        c[1] = HexBytes[i + 2 + k * 2];
                        CharToByte(c, out rlc1);
                        rc += rlc1;
                    }
                    if (rc != 0)
                        returnValue = 3;
                    switch ((char)HexBytes[i + 8])
                    {
                        case '0':
                            {
                                if (!ifulu1 && !ifulu)
                                {
                                    if (lu >= minaddr)
                                    {
                                        minaddr = lu;
                                        ltemp = lc;
                                    }

                                    testaddr += lc;
                                }
                            }
                            break;
                        case '1':
                            returnValue = 4;
                            break;
                        case '2':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            // Shift binds looser than addition, so this is ((hbc << 8) + lbc) <<
                            // 4, the same value the other method compares.
                            if (fullbase <= (hbc << 8) + lbc << 4)
                            {
                                fullbase = Convert.ToInt64(((hbc << 8) + lbc)) << 4;
                                ifulu1 = false;
                                minaddr = 0;
                            }
                            else
                                ifulu1 = true;
                            break;

                        case '4':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            if (xfullbase <= Convert.ToInt64(((hbc << 8) + lbc)) << 16)
                            {
                                xfullbase = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                                ifulu = false;
                                minaddr = 0;
                            }
                            else
                                ifulu = true;
                            break;

                        case '3':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            c[0] = HexBytes[i + 13];
                            c[1] = HexBytes[i + 14];
                            CharToByte(c, out rhc);
                            c[0] = HexBytes[i + 15];
                            c[1] = HexBytes[i + 16];
                            CharToByte(c, out rlc);
                            rl = Convert.ToInt64((hbc << 24) + (lbc << 16) + (rhc << 8) + rlc);
                            break;

                        case '5':
                            c[0] = HexBytes[i + 9];
                            c[1] = HexBytes[i + 10];
                            CharToByte(c, out hbc);
                            c[0] = HexBytes[i + 11];
                            c[1] = HexBytes[i + 12];
                            CharToByte(c, out lbc);
                            rh = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                            break;

                        default:
                            returnValue = 4;
                            break;
                    }
                    i += lc * 2 + 11;
                }
                else
                {
                    i++;
                }
            }

            if (returnValue == 0)
            {
                // No fromAddr is subtracted, so the length runs from address 0 to the end of the
                // highest record.
                minaddr += ltemp + fullbase + xfullbase;
                if (minaddr >= testaddr)
                    testaddr = minaddr;
                BinLength = testaddr;
                byte[] tempfilebuf;
                tempfilebuf = new byte[testaddr];
                for (i = 0; i < testaddr; i++)
                {
                    tempfilebuf[i] = (byte)BlankFill;
                }
                fullbase = 0;
                xfullbase = 0;
                for (i = 0; i < endAddr; )
                {
                    if (returnValue > 0)
                        break;

                    if (HexBytes[i] == ':')
                    {
                        c[0] = HexBytes[i + 1];
                        c[1] = HexBytes[i + 2];
                        CharToByte(c, out lc);
                        c[0] = HexBytes[i + 3];
                        c[1] = HexBytes[i + 4];
                        CharToByte(c, out hbc);
                        c[0] = HexBytes[i + 5];
                        c[1] = HexBytes[i + 6];
                        CharToByte(c, out lbc);
                        lu = Convert.ToInt64(((hbc << 8) + lbc));
                        switch ((char)HexBytes[i + 8])
                        {
                            case '0':
                                {
                                    // The offset is the absolute address: record address plus both
                                    // bases.
                                    lu = lu + fullbase + xfullbase;
                                    for (long k = 0; k < lc; k++)
                                    {
                                        c[0] = HexBytes[i + 9 + k * 2];
                                        c[1] = HexBytes[i + 10 + k * 2];
                                        CharToByte(c, out rlc);
                                        tempfilebuf[lu + k] = rlc;
                                    }
                                }
                                break;
                            case '1':
                                returnValue = 4;
                                break;
                            case '2':
                                c[0] = HexBytes[i + 9];
                                c[1] = HexBytes[i + 10];
                                CharToByte(c, out hbc);
                                c[0] = HexBytes[i + 11];
                                c[1] = HexBytes[i + 12];
                                CharToByte(c, out lbc);
                                fullbase = Convert.ToInt64(((hbc << 8) + lbc)) << 4;
                                break;
                            case '4':
                                c[0] = HexBytes[i + 9];
                                c[1] = HexBytes[i + 10];
                                CharToByte(c, out hbc);
                                c[0] = HexBytes[i + 11];
                                c[1] = HexBytes[i + 12];
                                CharToByte(c, out lbc);
                                xfullbase = Convert.ToInt64(((hbc << 8) + lbc) << 16);
                                break;
                            case '3':
                            case '5':
                                break;
                            default:
                                returnValue = 4;
                                break;
                        }
                        i += lc * 2 + 11;
                    }
                    else
                    {
                        i++;
                    }
                }

                // dbuf is filled in place with the smaller of its length and the image length, and
                // testaddr is overwritten with that count. No overflow code is set, so a 16-byte
                // dbuf with a 32-byte image returns 0 holding the first 16 bytes. A null dbuf
                // skips the copy, leaving BinLength as the only result.
                if (dbuf != null)
                {
                    if (dbuf.Length > 0)
                    {
                        int length = dbuf.Length;
                        if (length == 0)
                            testaddr = testaddr;
                        else
                            testaddr = length > testaddr ? testaddr : length;
                        for (i = 0; i < testaddr; i++)
                        {
                            dbuf[i] = tempfilebuf[i];
                        }
                    }
                    else
                    {
                        // An empty array is refused with code 7.
                        returnValue = 7;
                    }
                }
            }
            switch (returnValue)
            {
                case 0:
                    InfoString = "Success.";
                    break;
                case 1:
                    InfoString = "Open hex file error.";
                    break;
                case 2:
                    InfoString = "Hex file eof error.";
                    break;
                case 3:
                    InfoString = "Hex file checksum error.";
                    break;
                case 4:
                    InfoString = "Hex file wrong label.";
                    break;
                case 5:
                    InfoString = "Write Dest file error.";
                    break;
                case 6:
                    InfoString = "Dest buffer overflow.";
                    break;
                case 7:
                    InfoString = "Length parameter can not be NULL";
                    break;
                case 8:
                    InfoString = "Get bin length Success.";
                    break;
                default:
                    InfoString = "Unknow error.";
                    break;
            }
            InfoReturn = returnValue;
            return returnValue;
        }
        #endregion 函數名稱：  ConvertFile 
    }
    #endregion Hex轉Bin類
}

using System;

namespace lorderio.mpos.framework.modifiers.helpers
{
    internal class HexHelper
    {
        public static int BASE10 = 10;
        public static int BASE16 = 16;
        private static string INVALID_HEX_MESSAGE = "invalid characters for an hexadecimal number: ";
        private static string HEX_STRING_IS_NOT_EVEN_LENGTH = "string is not even: length = ";
        private HexHelper()
        {
        }

        /// <summary>
        /// Check wheter a string is an hexadecimal or not
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool isHex(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                char c = string.Format("{0}", str[i]).ToUpper()[0];
                if (c < StringHelper.CHAR_0 || (c > StringHelper.CHAR_9 && c < StringHelper.CHAR_A) || c > StringHelper.CHAR_F)
                {
                    return false;
                }
            }
            return true;
        }

        /*
         * Functions to convert integral primitives in hexadecimal strings 
         */

        public static string toHexString(int value)
        {
            return toHexString((long) value);
        }

        public static string toHexString(int value, int length)
        {
            return toHexString((long) value, length);
        }

        public static string toHexString(long value)
        {
            // Two hex digits per byte, so 0 gives "00" and 256 gives "0100".
            int length = ByteHelper.getLengthInByteFormat(value) << 1;
            return toHexString(value, length);
        }

        /// <summary>
        /// Fills from the right, one byte per pass, so length is expected to be even. An odd length
        /// writes hex[-1] and throws.
        /// </summary>
        public static string toHexString(long value, int length)
        {
            long currentValue = value;
            char[] hex = new char[length];
            // The digits come out upper-case because they are offset from CHAR_A.
            for (int i = hex.Length - 1; i >= 0; i -= 2)
            {
                int n0 = (int) (currentValue & ByteHelper.LOW_NIBBLE);
                int n1 = (int) ((currentValue & ByteHelper.HIGH_NIBBLE) >> ByteHelper.BITS_PER_NIBBLE);
                hex[i] = (char)(n0 + (n0 >= BASE10 ? (StringHelper.CHAR_A - BASE10) : StringHelper.CHAR_0));
                hex[i - 1] = (char)(n1 + (n1 >= BASE10 ? (StringHelper.CHAR_A - BASE10) : StringHelper.CHAR_0));
                currentValue >>= ByteHelper.BITS_PER_BYTE;
            }
            return new System.String(hex);
        }

        /// <summary>
        /// Get the hex string representation of an array of bytes
        /// </summary>
        /// <param name="data">the bytes</param>
        /// <returns>the hex string</returns>
        public static string toHexString(byte[] data)
        {
            return toHexString(data, 0, data.Length);
        }

        /// <summary>
        /// Get the hex string representation of a given a buffer of bytes, the offset and the length 
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the position on the bunch of bytes</param>
        /// <param name="length">the length</param>
        /// <returns>the hex string</returns>
        public static string toHexString(byte[] data, int offset, int length)
        {
            int j = 0;
            char[] hexChars = new char[length << 1];
            int i = 0;
            while (i < length)
            {
                byte value = data[i + offset];
                byte n0 = (byte)((value >> ByteHelper.BITS_PER_NIBBLE) & ByteHelper.LOW_NIBBLE);
                byte n1 = (byte)(value & ByteHelper.LOW_NIBBLE);
                hexChars[j] = (char)(n0 + (n0 >= BASE10 ? (StringHelper.CHAR_A - BASE10) : StringHelper.CHAR_0));
                hexChars[j + 1] = (char)(n1 + (n1 >= BASE10 ? (StringHelper.CHAR_A - BASE10) : StringHelper.CHAR_0));
                i++;
                j += 2;
            }
            return new string(hexChars);
        }


        /*
         * Functions to convert strings with hexadecimal numbers into bytes 
         */

        /// <summary>
        /// Get a hex string in byte format
        /// </summary>
        /// <param name="value">the hex string</param>
        /// <returns></returns>
        public static byte[] toBytes(string value)
        {
            // An odd-length string loses its last char here, because the byte count is rounded
            // down.
            byte[] data = new byte[value.Length / 2];
            toBytes(value, data, 0,value.Length / 2);
            return data;
        }

        /// <summary>
        /// Get a hex string in byte format
        /// </summary>
        /// <param name="value">the hex string</param>
        /// <param name="data">the buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        /// <returns></returns>
        public static void toBytes(string value, byte[] data, int offset, int length)
        {
            if (length == 0)
            {
                return;
            }
            //pad string with 0 on left side
            if (value.Length < (length * 2))
            {
                value = StringHelper.leftPad(value, (length * 2), '0');
            }
            int hexlen = value.Length;
            // Only reachable when the string was longer than length * 2, since padding always
            // yields an even length.
            if (hexlen % 2 != 0) {
                throw new System.FormatException(HEX_STRING_IS_NOT_EVEN_LENGTH + hexlen);
            }
            if (!isHex(value))
            {
                throw new System.FormatException(INVALID_HEX_MESSAGE + value);
            }
            for (int i = 0; i < hexlen; i += 2)
            {
                string h0 = string.Format("{0}", value[i]);
                string h1 = string.Format("{0}", value[i + 1]);
                int n0 = System.Convert.ToInt32(h0, BASE16) << ByteHelper.BITS_PER_NIBBLE;
                int n1 = System.Convert.ToInt32(h1, BASE16);
                data[(i / 2) + offset] = (byte)((n0 & ByteHelper.HIGH_NIBBLE) | (n1 & ByteHelper.LOW_NIBBLE));
            }
        }
    }
}

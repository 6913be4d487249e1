using System;

namespace lorderio.mpos.framework.modifiers.helpers
{
    internal class NumericHelper
    {
        private static string EXCEEDED_INT_MESSAGE = "Number is bigger than possible for an integer";
        private static string EXCEEDED_LONG_MESSAGE = "Number is bigger than possible for a long";
        private static string INVALID_BCD_MESSAGE = "invalid bcd format: ";
        private static string HEX_STRING_IS_NOT_EVEN_LENGTH = "string is not even: length = ";
        private NumericHelper()
        {
        }

        /// <summary>
        /// Accepts only ASCII '0'..'9'. Signs, spaces and separators fail, and an empty string
        /// passes.
        /// </summary>
        public static bool isNumeric(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c < StringHelper.CHAR_0 || c > StringHelper.CHAR_9)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the max value of a decimal number with N digits
        /// </summary>
        /// <param name="length">N=number of digits</param>
        /// <returns>the max value</returns>
        public static long getMaxDecimalValue(int length)
        {
            long val = 1;
            for (int i = 0; i < length; i++)
            {
                val *= HexHelper.BASE10;
            }
            if (val < 0)
            {
                return long.MaxValue;
            }
            return val - 1;
        }


        /// <summary>
        /// Get the number of digits that represents an integer value
        /// </summary>
        /// <param name="value">the number</param>
        /// <returns>the number of digits</returns>
        public static int getNumberOfDigits(int value)
        {
            return getNumberOfDigits((long) value);
        }

        /// <summary>
        /// Get the number of digits that represents a long value
        /// </summary>
        /// <param name="value">the number</param>
        /// <returns>the number of digits</returns>
        public static int getNumberOfDigits(long value)
        {
            // Assumes value is non-negative, since Log10 of a negative number is NaN.
            long temp = value;
            if (temp == 0)
            {
                return 1;
            }
            // Example: 999 gives floor(2.9996) + 1 = 3 digits.
            return (int)System.Math.Log10(temp) + 1;
        }

        /// <summary>
        /// Get an integer from a bunch of bytes with length
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the integer value</returns>
        public static int toInt(byte[] data, int offset, int length)
        {
            // Plain truncation to 32 bits, so a length above 4 keeps only the low 4 bytes.
            return (int) toLong(data, offset, length);
        }

        /// <summary>
        /// Get a long from a bunch of bytes with length
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the long value</returns>
        public static long toLong(byte[] data, int offset, int length)
        {
            long val = 0;
            for (int i = 0; i < length; i++)
            {
                val <<= ByteHelper.BITS_PER_BYTE;
                val |= (data[offset + i] & (byte)ByteHelper.ALL_BITS);
            }
            return val;
        }

        /*
         * Functions to convert bcd formatted bytes into strings, integers and long
         */

        /// <summary>
        /// Get an integer from a bunch of bytes with length on BCD format
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the integer value</returns>
        public static int bcdToInt(byte[] data, int offset, int length)
        {
            int val = 0;
            for (int i = 0; i < length; i++)
            {
                byte bcdValue = (byte)(data[offset + i] & ByteHelper.ALL_BITS);
                int n0 = (bcdValue & ByteHelper.HIGH_NIBBLE) >> ByteHelper.BITS_PER_NIBBLE;
                int n1 = bcdValue & ByteHelper.LOW_NIBBLE;
                // A nibble of 0xA to 0xF is not a decimal digit and is rejected.
                if (n0 >= HexHelper.BASE10 || n1 >= HexHelper.BASE10)
                {
                    throw new System.FormatException(INVALID_BCD_MESSAGE + bcdValue);
                }
                long n = ((long)val * HexHelper.BASE10) + n0;
                // Overflow is detected as the result, computed as a long, going above the
                // largest int value.
                if (n > int.MaxValue)
                {
                    throw new System.FormatException(EXCEEDED_INT_MESSAGE);
                }
                val = (int)n;
                n = ((long)val * HexHelper.BASE10) + n1;
                if (n > int.MaxValue)
                {
                    throw new System.FormatException(EXCEEDED_INT_MESSAGE);
                }
                val = (int)n;
            }
            return val;
        }

        /// <summary>
        /// Get a long from a bunch of bytes with length on BCD format
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the long value</returns>
        public static long bcdToLong(byte[] data, int offset, int length)
        {
            long val = 0;
            for (int i = 0; i < length; i++)
            {
                byte bcdValue = (byte)(data[offset + i] & ByteHelper.ALL_BITS);
                int n0 = (bcdValue & ByteHelper.HIGH_NIBBLE) >> ByteHelper.BITS_PER_NIBBLE;
                int n1 = bcdValue & ByteHelper.LOW_NIBBLE;
                if (n0 >= HexHelper.BASE10 || n1 >= HexHelper.BASE10)
                {
                    throw new System.FormatException(INVALID_BCD_MESSAGE + bcdValue);
                }
                long n = (val * HexHelper.BASE10) + n0;
                if (n < val)
                {
                    throw new System.FormatException(EXCEEDED_LONG_MESSAGE);
                }
                val = n;
                n = (val * HexHelper.BASE10) + n1;
                if (n < val)
                {
                    throw new System.FormatException(EXCEEDED_LONG_MESSAGE);
                }
                val = n;
            }
            return val;
        }

        /// <summary>
        /// Get a numeric string from a bunch of bytes with length on BCD format
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the numeric string</returns>
        public static string bcdToString(byte[] data, int offset, int length)
        {
            string val = HexHelper.toHexString(data, offset, length);
            if (!isNumeric(val)) {
                throw new System.FormatException(INVALID_BCD_MESSAGE + val);
            }
            return val;
        }


        /*
         * Functions to convert strings, integers and long into bunch of bytes with length on BCD format
         */

        /// <summary>
        /// Get a bcd bytes from an integer
        /// </summary>
        /// <param name="value">the number</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(int value)
        {
            return toBCD((long) value);
        }

        /// <summary>
        /// Get a bcd bytes from an integer
        /// </summary>
        /// <param name="value">the number</param>
        /// <param name="length">the length</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(int value, int length)
        {
            return toBCD((long) value, length);
        }

        /// <summary>
        /// Get a bcd bytes from an integer
        /// </summary>
        /// <param name="value">the number</param>
        /// <param name="data">the output data</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        public static void toBCD(int value, byte[] data, int offset, int length)
        {
            toBCD((long) value, data, offset, length);
        }

        /// <summary>
        /// Get a bcd bytes from a long
        /// </summary>
        /// <param name="value">the number</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(long value)
        {
            int numberDigits = getNumberOfDigits(value);
            // Two digits per byte, rounded up. Example: 12345 has 5 digits, so it needs 3 bytes.
            int length = (numberDigits / 2) + (numberDigits % 2);
            return toBCD(value, length);
        }

        /// <summary>
        /// Get a bcd bytes from a long
        /// </summary>
        /// <param name="value">the number</param>
        /// <param name="length">the length</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(long value, int length)
        {
            byte[] bytes = new byte[length];
            toBCD(value, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Get a bcd bytes from a long
        /// </summary>
        /// <param name="value">the number</param>
        /// <param name="data">the output data</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        public static int toBCD(long value, byte[] data, int offset, int length)
        {
            // Dividing by 100 peels off one byte of two decimal digits per step.
            long divider = HexHelper.BASE10 * HexHelper.BASE10;
            long remainder = value;
            for (int i = length - 1; i >= 0; i--)
            {
                int currentByteValue = (int)(remainder % divider);
                data[offset + i] = (byte)(((currentByteValue / HexHelper.BASE10) << ByteHelper.BITS_PER_NIBBLE) | ((currentByteValue % HexHelper.BASE10) & ByteHelper.ALL_BITS));
                remainder /= divider;
            }
            return length;
        }

        /// <summary>
        /// Get a bcd bytes from a numeric string
        /// </summary>
        /// <param name="value">the numeric string</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(string value)
        {
            // length is a digit count here, not a byte count. The next overload halves it,
            // rounding up.
            return toBCD(value, value.Length);
        }

        /// <summary>
        /// Get a bcd bytes from a numeric string
        /// </summary>
        /// <param name="value">the numeric string</param>
        /// <param name="length">the length</param>
        /// <returns>the bcd bytes</returns>
        public static byte[] toBCD(string value, int length)
        {
            // The byte count is capped at what value needs, and only the last length digits are
            // written, as the long overloads keep the low-order digits.
            int len = System.Math.Min(length, value.Length);
            value = value.Substring(value.Length - len);
            len = (len / 2) + (len % 2);
            byte[] data = new byte[len];
            toBCD(value, data, 0, len);
            return data;
        }

        /// <summary>
        /// Get a bcd bytes from a numeric string
        /// </summary>
        /// <param name="value">the numeric string</param>
        /// <param name="data">the output data</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        public static void toBCD(string value, byte[] data, int offset, int length)
        {
            if (length == 0)
            {
                return;
            }
            // A value longer than length * 2 digits is left unpadded and written whole, which can
            // overrun length.
            string representation = StringHelper.leftPad(value, length * 2, '0');
            int hexlength = representation.Length;
            bool isNumeric = NumericHelper.isNumeric(value);
            if (hexlength % 2 != 0)
            {
                throw new System.FormatException(HEX_STRING_IS_NOT_EVEN_LENGTH + hexlength);
            }
            if (!isNumeric)
            {
                throw new System.FormatException(INVALID_BCD_MESSAGE + value);
            }
            for (int i = 0; i < hexlength; i += 2)
            {
                string h0 = string.Format("{0}", representation[i]);
                string h1 = string.Format("{0}", representation[i + 1]);
                int n0 = System.Convert.ToInt32(h0, HexHelper.BASE10) << ByteHelper.BITS_PER_NIBBLE;
                int n1 = System.Convert.ToInt32(h1, HexHelper.BASE10);
                data[(i / 2) + offset] = (byte)((n0 & ByteHelper.HIGH_NIBBLE) | (n1 & ByteHelper.LOW_NIBBLE));
            }
        }
    }
}

using System;

namespace lorderio.mpos.framework.modifiers.helpers
{
    internal class StringHelper
    {
        /// <summary>
        /// ASCII codes of '0', '9', 'A' and 'F', used in the range checks and the hex digit math.
        /// </summary>
        public static int CHAR_0 = 48;
        public static int CHAR_9 = 57;
        public static int CHAR_A = 65;
        public static int CHAR_F = 70;
        private static string INVALID_NUMBER_MESSAGE = "invalid characters for an number: ";
        private StringHelper()
        {
        }

        public static bool isEmpty(string str)
        {
            return str == null || str.Length == 0;
        }

        public static string rightPad(string str, int length)
        {
            return rightPad(str, length, ' ');
        }

        /// <summary>
        /// Funtion to right pad a string with spaces to a certain size
        /// </summary>
        /// <param name="str">the input string</param>
        /// <param name="length">the final length</param>
        /// <param name="padChar">the pad</param>
        /// <returns></returns>
        public static string rightPad(string str, int length, char padChar)
        {
            if (length <= str.Length)
                return str;
            return str.PadRight(length, padChar);
        }
        /// <summary>
        /// Function to left pad a string with spaces to a certain size
        /// </summary>
        /// <param name="str">the input string</param>
        /// <param name="length">the final length</param>
        /// <returns></returns>
        public static string leftPad(string str, int length)
        {
            return leftPad(str, length, ' ');
        }

        /// <summary>
        /// Function to left pad a string with spaces to a certain size
        /// </summary>
        /// <param name="str">the input string</param>
        /// <param name="length">the final length</param>
        /// <param name="padChar">the pad</param>
        /// <returns></returns>
        public static string leftPad(string str, int length, char padChar)
        {
            if (length <= str.Length)
                return str;
            return str.PadLeft(length, padChar);
        }

        /// <summary>
        /// Returns the index of the first char that is not in searchChars. A null or empty input
        /// gives -1.
        /// </summary>
        public static int indexOfAnyBut(string str, string searchChars)
        {
            if (!isEmpty(str) && !isEmpty(searchChars))
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (searchChars.IndexOf(str[i]) < 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Retrieve the last index a given string in another
        /// </summary>
        /// <param name="str">the base string</param>
        /// <param name="searchChars">the search string</param>
        /// <returns>the index</returns>
        public static int lastIndexOfAnyBut(string str, string searchChars)
        {
            if (!isEmpty(str) && !isEmpty(searchChars))
            {
                for (int i = str.Length - 1; i >= 0; i--)
                {
                    if (searchChars.IndexOf(str[i]) < 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Remove pad on the left side of a string that contains the same pad as input
        /// </summary>
        /// <param name="str">the input string</param>
        /// <param name="padChar">the pad</param>
        /// <returns></returns>
        public static string removeLeftPad(string str, char padChar)
        {
            int idx = indexOfAnyBut(str, padChar.ToString());
            if (idx < 0)
            {
                return str;
            }
            return str.Substring(idx);
        }

        /// <summary>
        /// Remove pad on the right side of a string that contains the same pad as input
        /// </summary>
        /// <param name="str">the input string</param>
        /// <param name="padChar">the pad</param>
        /// <returns></returns>
        public static string removeRightPad(string str, char padChar)
        {
            int idx = lastIndexOfAnyBut(str, padChar.ToString());
            if (idx < 0)
            {
                return str;
            }
            return str.Substring(0, idx + 1);
        }

        /// <summary>
        /// Throws on an empty or null input.
        /// </summary>
        public static string capitalize(string input)
        {
            return input.Substring(0, 1).ToUpper() + input.Substring(1);
        }

        /*
         * Conversions from primitives to strings
         */

        /// <summary>
        /// Convert a long to its string format 
        /// </summary>
        /// <param name="value">the long value</param>
        /// <returns>the string</returns>
        public static string toString(long value)
        {
            return System.Convert.ToString( value);
        }

        /// <summary>
        /// Convert a long to its string format up to length
        /// </summary>
        /// <param name="value">the long value</param>
        /// <param name="length">the length</param>
        /// <returns>the string</returns>
        public static string toString(long value, int length)
        {
            return leftPad(System.Convert.ToString( value), length, '0');
        }

        /// <summary>
        /// Convert an int to its string format 
        /// </summary>
        /// <param name="value">the integer value</param>
        /// <returns>the string</returns>
        public static string toString(int value)
        {
            return System.Convert.ToString( value);
        }

        /// <summary>
        /// Convert an int to its string format up to length
        /// </summary>
        /// <param name="value">the int value</param>
        /// <param name="length">the length</param>
        /// <returns>the string</returns>
        public static string toString(int value, int length)
        {
            return leftPad(System.Convert.ToString( value), length, '0');
        }

        /*
         * Conversions from bytes to strings
         */

        /// <summary>
        /// Convert an array os bytes into a string
        /// </summary>
        /// <param name="data">the bytes</param>
        /// <returns>the string</returns>
        public static string toString(byte[] data)
        {
            return toString(data, 0, data.Length);
        }

        /// <summary>
        /// Convert a bunch of bytes with length and a given offset into a string
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the string</returns>
        public static string toString(byte[] data, int offset, int length)
        {
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = (char)(data[i + offset] & ByteHelper.ALL_BITS);
            }
            return new string(chars);
        }

        /*
         * Conversions from bytes to numeric strings
         */

        /// <summary>
        /// Convert a bunch of numeric chars into a string
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <returns>the string</returns>
        public static string toNumericString(byte[] data)
        {
            return toNumericString(data, 0, data.Length);
        }

        /// <summary>
        /// Convert a bunch of numeric chars with length and a given offset into a string
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length</param>
        /// <returns>the string</returns>
        public static string toNumericString(byte[] data, int offset, int length)
        {
            if (length == 0)
            {
                return "";
            }
            string val = toString(data, offset, length);
            if (!NumericHelper.isNumeric(val))
            {
                throw new System.FormatException(INVALID_NUMBER_MESSAGE + val);
            }
            return val;
        }
    }
}

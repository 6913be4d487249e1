using System;

namespace lorderio.mpos.framework.modifiers.helpers
{
    internal static class ByteHelper
    {
        public static int BITS_PER_BYTE = 8;
        public static int BITS_PER_NIBBLE = 4;
        public static int ALL_BITS = 255;
        public static int LOW_NIBBLE = 15;
        public static int HIGH_NIBBLE = 240;
        private static string INVALID_NUMBER_MESSAGE = "invalid characters for an number: ";
        /// <summary>
        /// Counts significant bits by finding the first power of two above val, then rounds up to
        /// whole bytes. Example: 256 needs 9 bits, so 2 bytes. Zero or any negative value gives 0.
        /// </summary>
        public static int getNumberOfBytes(long val)
        {
            int num = 0;
            while (num < 63 && (1L << num) <= val)
            {
                num++;
            }
            // Ceiling of num / 8: 9 bits gives 1 + 1 = 2 bytes, 8 bits gives exactly 1.
            return (num / 8) + ((num % 8 > 0) ? 1 : 0);
        }

        public static int getLengthInByteFormat(int value)
        {
            return getLengthInByteFormat((long) value);
        }

        public static int getLengthInByteFormat(long value)
        {
            // Zero still needs one byte to be written, although getNumberOfBytes returns 0 for it.
            if (value == 0)
            {
                return 1;
            }
            return getNumberOfBytes(value);
        }

        /*
         * Conversions from ASCII, UTF-8, NUMERIC strings to CISI bytes.
         */

        /// <summary>
        /// Function to convert a numeric string into bytes
        /// </summary>
        /// <param name="value">the numeric string</param>
        /// <returns>numeric bytes</returns>
        public static byte[] toNumericBytes(string value)
        {
            if (value.Length == 0)
            {
                return new byte[0];
            }
            if (!NumericHelper.isNumeric(value))
            {
                throw new System.FormatException(INVALID_NUMBER_MESSAGE + value);
            }
            return toBytes(value);
        }

        /// <summary>
        /// Function to convert a numeric string into an existing byte array at a given offset
        /// </summary>
        /// <param name="value">the numeric string</param>
        /// <param name="data">the byte array buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <returns></returns>
        public static int toNumericBytes(string value, byte[] data, int offset)
        {
            byte[] contents = toNumericBytes(value);
            System.Array.Copy(contents, 0, data, offset, contents.Length);
            return contents.Length;
        }

        /// <summary>
        /// Function to convert a string to bytes
        /// </summary>
        /// <param name="value">the string</param>
        /// <returns>the bytes</returns>
        public static byte[] toBytes(string value)
        {
            byte[] bytes = new byte[value.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)value[i];
            }
            return bytes;
        }

        /// <summary>
        /// Function to convert a string into an existing byte array at a given offset
        /// </summary>
        /// <param name="value">the string</param>
        /// <param name="data">the byte array buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <returns></returns>
        public static int toBytes(string value, byte[] data, int offset)
        {
            byte[] contents = toBytes(value);
            System.Array.Copy(contents, 0, data, offset, contents.Length);
            return contents.Length;
        }

        /*
         * Conversions from integral types to CISI bytes.
         */

        /// <summary>
        /// Get the bytes of an integer
        /// </summary>
        /// <param name="value">the integer</param>
        /// <returns>the bytes</returns>
        public static byte[] toBytes(int value)
        {
            return toBytes((long) value);
        }

        /// <summary>
        /// Get the bytes of an integer with a specified length
        /// </summary>
        /// <param name="value">the integer</param>
        /// <param name="length">the length</param>
        /// <returns>the bytes</returns>
        public static byte[] toBytes(int value, int length)
        {
            return toBytes((long) value, length);
        }

        /// <summary>
        /// Get the bytes of an integer with a specified length
        /// </summary>
        /// <param name="value">the integer</param>
        /// <param name="data">the buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        /// <returns></returns>
        public static int toBytes(int value, byte[] data, int offset, int length)
        {
            toBytes((long) value, data, offset, length);
            return length;
        }

        /// <summary>
        /// Get the bytes of an long
        /// </summary>
        /// <param name="value">the long</param>
        /// <returns>the bytes</returns>
        public static byte[] toBytes(long value)
        {
            return toBytes(value, getLengthInByteFormat(value));
        }

        /// <summary>
        /// Get the bytes of a long with a specified length
        /// </summary>
        /// <param name="value">the long</param>
        /// <param name="length">the length</param>
        /// <returns>the bytes</returns>
        public static byte[] toBytes(long value, int length)
        {
            byte[] value_array = new byte[length];
            toBytes(value, value_array, 0, length);
            return value_array;
        }

        /// <summary>
        /// Get the bytes of an long
        /// </summary>
        /// <param name="value">the long</param>
        /// <param name="data">the buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <returns></returns>
        public static int toBytes(long value, byte[] data, int offset)
        {
            return toBytes(value, data, offset, getLengthInByteFormat(value));
        }

        /// <summary>
        /// Get the bytes of a long with a specified length
        /// </summary>
        /// <param name="value">the long</param>
        /// <param name="data">the buffer</param>
        /// <param name="offset">the position in the buffer where to put bytes</param>
        /// <param name="length">the length</param>
        /// <returns></returns>
        public static int toBytes(long value, byte[] data, int offset, int length)
        {
            // Fails before any byte is written, so a short buffer is left as it was.
            if (data.Length - offset < length)
            {
                throw new System.IndexOutOfRangeException(string.Format("{0}", (data.Length + length)));
            }
            long currentValue = value;
            for (int i = length - 1; i >= 0; i--)
            {
                data[i + offset] = (byte)(currentValue & ByteHelper.ALL_BITS);
                currentValue >>= ByteHelper.BITS_PER_BYTE;
            }
            return length;
        }

        /// <summary>
        /// Get the index of a specific pattern of bytes
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="pattern">the pattern of bytes to search on the bunch of bytes</param>
        /// <returns>the index of a specific pattern of bytes or -1 if the pattern is not found</returns>
        public static int indexOf(byte[] data, byte[] pattern)
        {
            return indexOf(data, 0, pattern);
        }

        /// <summary>
        /// Get the index of a specific pattern of bytes given an offset on the bunch of bytes
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="pattern">the pattern of bytes to search on the bunch of bytes</param>
        /// <returns>the index of a specific pattern of bytes or -1 if the pattern is not found</returns>
        public static int indexOf(byte[] data, int offset, byte[] pattern)
        {
            if (data.Length > offset && pattern.Length > 0)
            {
                int[] failure = computeFailure(pattern);
                int j = 0;
                for (int i = offset; i < data.Length; i++)
                {
                    // On a mismatch, fall back to the longest prefix of the pattern that is also a
                    // suffix of what has matched so far, instead of rescanning data.
                    while (j > 0 && pattern[j] != data[i])
                    {
                        j = failure[j - 1];
                    }
                    if (pattern[j] == data[i])
                    {
                        j++;
                    }
                    if (j == pattern.Length)
                    {
                        // i is the index of the last matched byte, so the match starts
                        // pattern.Length - 1 before it.
                        return (i - pattern.Length) + 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Compute a "failure array" to help on searching bytes on a bunch of bytes
        /// </summary>
        /// <param name="pattern">the bunch of bytes</param>
        /// <returns>a "failure array" to help on searching bytes</returns>
        private static int[] computeFailure(byte[] pattern)
        {
            int[] failure = new int[pattern.Length];
            int j = 0;
            for (int i = 1; i < pattern.Length; i++)
            {
                while (j > 0 && pattern[j] != pattern[i])
                {
                    j = failure[j - 1];
                }
                if (pattern[j] == pattern[i])
                {
                    j++;
                }
                failure[i] = j;
            }
            return failure;
        }

        /// <summary>
        /// Get the last index of a specific pattern of bytes
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="pattern">the pattern of bytes to search on the bunch of bytes</param>
        /// <returns>the index of a specific pattern of bytes or -1 if the pattern is not found</returns>
        public static int lastIndexOf(byte[] data, byte[] pattern)
        {
            return lastIndexOf(data, 0, pattern);
        }

        /// <summary>
        /// Get the index of a specific pattern of bytes given an offset on the bunch of bytes
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="pattern">the pattern of bytes to search on the bunch of bytes</param>
        /// <returns>the index of a specific pattern of bytes or -1 if the pattern is not found</returns>
        public static int lastIndexOf(byte[] data, int offset, byte[] pattern)
        {
            int found = 0;
            int lastIndex = -1;
            int fromIndex = offset;
            while (found >= 0)
            {
                found = indexOf(data, fromIndex, pattern);
                if (found >= 0)
                {
                    lastIndex = found;
                    fromIndex = found + pattern.Length;
                }
            }
            return lastIndex;
        }

        /// <summary>
        /// The upper bound is an end index, not a count, and it is capped at the array length.
        /// </summary>
        public static void Fill<T>(this T[] arr, int offset, int length, T value)
        {
            for (int i = offset; i < System.Math.Min(arr.Length, length); i++)
                arr[i] = value;
        }

        /// <summary>
        /// Replace a block of bytes with masked value 
        /// </summary>
        /// <param name="data">the bunch of bytes</param>
        /// <param name="offset">the offset</param>
        /// <param name="length">the length of the block</param>
        /// <param name="maskValue">the value to mask</param>
        public static void mask(byte[] data, int offset, int length, byte maskValue)
        {
            // Fill takes an end index, so offset + length is passed here.
            data.Fill(offset, offset + length, maskValue);
        }

        public static byte[] concat(byte[] content1, byte[] content2)
        {
            if (content1 == null || content2 == null)
            {
                throw new System.ArgumentNullException();
            }
            byte[] contents = new byte[content1.Length + content2.Length];
            System.Buffer.BlockCopy(content1, 0, contents, 0, content1.Length);
            System.Buffer.BlockCopy(content2, 0, contents, content1.Length, content2.Length);
            return contents;
        }

        public static void copy(byte[] source, int sourceIndex, byte[] dest, int destIndex, int length)
        {
            System.Array.Copy(source, sourceIndex, dest, destIndex, length);
        }
    }
}

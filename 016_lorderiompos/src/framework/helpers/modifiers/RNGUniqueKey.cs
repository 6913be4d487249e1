using System;
using System.Security.Cryptography;

namespace lorderio.mpos.framework.helpers.modifiers
{
    internal static class RNGUniqueKey
    {

        static readonly string TokenChars = "0123456789ABCDEFGHJKMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz";    // Omits Lo and I and Oo

        private static string GetKey(this string characterSet, uint length)
        {
            // This array is replaced at once by the 16 GUID bytes, so indexes from 16 upward do
            // not exist.
            byte[] bytes = new byte[length];
            bytes = Guid.NewGuid().ToByteArray();

            char[] hex = new char[length];
            char[] chars = characterSet.ToCharArray();
            int charSetLength = chars.Length;

            // Only length - 3 chars are filled, and the rest stay '\0'. length must be at least 3,
            // because uint subtraction wraps, and bytes only exists up to index 15.
            for (int i = 0; i < length - 3; i++)
            {
                // The modulo gives a small bias toward the first chars of the set, since 256 is
                // not a multiple of its length.
                hex[i] = chars[bytes[i] % charSetLength];
            }
            return new string(hex);
        }

        public static string GetKey(uint length)
        {
            return TokenChars.GetKey(length);
        }
    }
}

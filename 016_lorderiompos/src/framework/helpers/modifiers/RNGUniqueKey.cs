/*
 * Builds random keys from a fixed character set with a cryptographic random number generator, one
 * random byte per character, reduced modulo the set size.
 */
using System;
using System.Security.Cryptography;

namespace lorderio.mpos.framework.helpers.modifiers
{
    internal static class RNGUniqueKey
    {

        /// <summary>
        /// 57 characters: 10 digits, 23 uppercase and 24 lowercase letters.
        /// </summary>
        static readonly string TokenChars = "0123456789ABCDEFGHJKMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz";    // Omits Lo and I and Oo

        private static string GetKey(this string characterSet, uint length)
        {
            // One random byte for each character of the key.
            byte[] bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);

            char[] hex = new char[length];
            char[] chars = characterSet.ToCharArray();
            int charSetLength = chars.Length;

            for (int i = 0; i < length; i++)
            {
                // E.g. byte 200 gives 200 % 57 = 29, which is 'W'; a length of 0 yields an empty
                // string.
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

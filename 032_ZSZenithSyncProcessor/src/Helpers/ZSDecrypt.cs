/*
 * Turns an encrypted byte file into text with a rolling-key XOR pass followed by UTF-16 decoding.
 */
using System.Text;

namespace ZSZenithSync.Processor.Helpers
{
    public class ZSDecrypt
    {
        private static int c1 = 180234790;
        private static int c2 = 97432081;

        public static byte[] DecryptBytes(byte[] enc, int key)
        {
            byte[] b = new byte[enc.Length];
            for (int i = 0; i < enc.Length; ++i)
            {
               b[i] = (byte)(enc[i] ^ (key >> 8)); // Apply XOR decryption
               // The next key is built from the encrypted byte, not the decrypted one, so each
               // output byte depends on all earlier input bytes.
               key = (enc[i] + key) * c1 + c2; // Update key for next byte
            }
            return b;
        }

        public static string DecodeUTF16Bytes(byte[] utf16)
        {
            // Encoding.Unicode reads little-endian UTF-16, and Trim drops byte-order marks at
            // either end.
            return Encoding.Unicode.GetString(utf16).Trim('\uFEFF');
        }
    }
}

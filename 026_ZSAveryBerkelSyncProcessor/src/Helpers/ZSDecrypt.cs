/*
 * Decrypts bytes with a running integer key and decodes UTF-16 text.
 */
using System.Text;

namespace ZSAveryBerkelSync.Processor.Helpers
{
  public class ZSDecrypt
  {
    private static int c1 = 180234790;
    private static int c2 = 97432081;


    public static byte[] DecryptBytes(byte[] enc, int key)
    {
      byte[] outputArray = new byte[enc.Length];
      for (int cssID = 0; cssID < enc.Length; cssID++)
      {
        // Shift binds tighter than XOR, so each byte is enc XOR (key >> 8), cut to its low eight
        // bits.
        outputArray[cssID] = (byte)(enc[cssID] ^ key >> 8);
        // The next key depends on the encrypted byte, so decryption must start from the first
        // byte.
        key = (enc[cssID] + key) * c1 + c2;
      }
      return outputArray;
    }

    public static string DecodeUTF16Bytes(byte[] utf16)
    {
      return Encoding.Unicode.GetString(utf16).Trim('\uFEFF');
    }
  }
}

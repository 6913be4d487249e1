/*
 * Produces random token strings used as transaction ids, and appends to a per-day log file beside
 * the executable.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace TellaTia
{
    [ComVisible(false)]
    public static class Utils
    {
		/// <summary>
		/// 57 characters; I, L, O, l and o are left out.
		/// </summary>
		private static readonly string TokenChars = "0123456789ABCDEFGHJKMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz";

		private static string RNGGetKey(this string characterSet, uint length)
		{
			var rngCrypto = new RNGCryptoServiceProvider();
			var bytes = new byte[length];

			// Each non-zero byte, from 1 to 255, selects a character by remainder; for example,
			// byte 60 gives index 3 ('3') and byte 200 gives index 29 ('W').
			rngCrypto.GetNonZeroBytes(bytes);
			var chars = new char[length];
			var set = characterSet.ToCharArray();
			var setLength = set.Length;
			for (var i = 0; i < length; ++i)
				chars[i] = set[bytes[i] % setLength];
			return new string(chars);
		}

		public static string RNGGetKey(uint length)
		{
			return RNGGetKey(TokenChars, length);
		}



		public static void appendLog(string msg)
		{
			System.IO.Directory.CreateDirectory(getCurrentPath() + "\\logs");
			var today = DateTime.Now;
			var fileID = today.ToString("yyyyMMdd");
			// One file per local day, named with the yyyyMMdd date; AppendText creates the file if
			// it is missing.
			using (StreamWriter streamWriter = System.IO.File.AppendText(getCurrentPath() + "\\logs\\MPOS_CMD_"+fileID+".txt"))
			{
				streamWriter.WriteLine(msg);
			}
		}



		private static string getCurrentPath()
		{
			var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			// Unescaping turns encoded characters such as %20 back into spaces before the folder
			// is taken.
			return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
		}

    }
}

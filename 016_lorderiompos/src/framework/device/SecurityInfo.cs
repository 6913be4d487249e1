using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CliTestConsole.lorderio.mpos.framework.device
{
    /// <summary>
    /// The device id the SDK reports: the SHA-256 of the machine's name and user, in hex.
    /// </summary>
    public static class SecurityInfo
    {
        public static string Value()
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)).Select(b => b.ToString("X2")));
        }
    }
}

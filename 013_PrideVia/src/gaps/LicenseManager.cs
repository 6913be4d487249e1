using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrideVia.License
{
    /// <summary>
    /// The licence check: a key file beside the program (PrideVia.key) names the licensed machine on its first line and
    /// carries the issuer's RSA/SHA-256 signature of that line, in base64, on the second. The issuer's public key is not in
    /// the repository; the one below is a placeholder whose private half was not kept, so no key file passes it.
    /// </summary>
    public static class LicenseManager
    {
        public const string KeyFileName = "PrideVia.key";
        private const string PublicKey = "<RSAKeyValue><Modulus>xSszb0znghs93MzPBJ1mC7bq6CNWFXJ8m+hO/eAwsxlzcNWQTWKK8/tw6qpHCC1EG3OsPoFkk8Ub8xhEV8MbcaSAfxhPPEpY+pVxG61vMW41BQwJeM/eT51MeWM+oscmh10oo5oBOkhgQoR7ZnE6Z+mIeLm4nMkkzJJmx4M4TyGdI7iK/wJ6GvIQDsZYihxunpCKtO2jiuc/Afr1/VJy1PUgFmJl7mVrmdQuEj1GLh7v2uAP0S+Jdx0p5FFQWmP2sDJhNkG95UuWFJOyVEAU+0gjd+hHGtAv0rvqkSGwMv1qREqhU6O/yHG+o1+UA9kw6SZhTkjbNkAxgPMcnaNSdw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static bool ValidateKeyFile()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KeyFileName);
            if (!File.Exists(path)) return false;
            var lines = File.ReadAllLines(path);
            if (lines.Length < 2 || !string.Equals(lines[0].Trim(), Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(lines[0].Trim()), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(lines[1].Trim()));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}

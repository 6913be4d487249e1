using System.Security.Cryptography;
using System.Text;
using Bravanor.Ports.Security;

namespace Bravanor.Adapters.Security;

/// <summary>
/// The AES key (32 bytes) and IV (16 bytes), in base64, that protect the configuration file, derived from the machine's
/// name so that the file only opens where it was written.
/// </summary>
public class ZSSecurityKey : IZSSecurityKey
{
    private static byte[] Seed => SHA256.HashData(Encoding.UTF8.GetBytes("ValteRo:" + Environment.MachineName));

    public string GetSecret() => Convert.ToBase64String(Seed);

    public string GetVector() => Convert.ToBase64String(MD5.HashData(Seed));
}

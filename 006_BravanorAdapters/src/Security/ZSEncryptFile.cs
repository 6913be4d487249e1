using System.Security.Cryptography;
using System.Text;
using Bravanor.Ports.Security;

namespace Bravanor.Adapters.Security;

/// <summary>
/// Writes text to a file, AES-CBC encrypted (PKCS7 padding) with the key and IV of IZSSecurityKey.
/// </summary>
public class ZSEncryptFile(IZSSecurityKey key) : IZSEncryptFile
{
    public void Encrypt(string fileName, string data)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(key.GetSecret());
        File.WriteAllBytes(fileName, aes.EncryptCbc(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(key.GetVector())));
    }
}

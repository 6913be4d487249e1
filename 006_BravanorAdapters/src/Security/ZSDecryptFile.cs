using System.Security.Cryptography;
using System.Text;
using Bravanor.Ports.Security;

namespace Bravanor.Adapters.Security;

/// <summary>
/// Reads a file written by ZSEncryptFile.
/// </summary>
public class ZSDecryptFile(IZSSecurityKey key) : IZSDecryptFile
{
    public string Decrypt(string fileName)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(key.GetSecret());
        return Encoding.UTF8.GetString(aes.DecryptCbc(File.ReadAllBytes(fileName), Convert.FromBase64String(key.GetVector())));
    }
}

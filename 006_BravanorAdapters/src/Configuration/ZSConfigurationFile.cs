using System.Text.Json;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Security;

namespace Bravanor.Adapters.Configuration;

/// <summary>
/// The configuration kept encrypted in configuration.dat beside the program. A first start writes one with no
/// devices, active, and a new random key.
/// </summary>
public class ZSConfigurationFile : IZSConfigurationFile
{
    public static readonly string FileName = Path.Combine(AppContext.BaseDirectory, "configuration.dat");

    private readonly IZSEncryptFile _encrypt;

    public IZSConfigurationData Data { get; private set; }

    public ZSConfigurationFile(IZSDecryptFile decrypt, IZSEncryptFile encrypt)
    {
        _encrypt = encrypt;
        if (File.Exists(FileName))
        {
            Data = JsonSerializer.Deserialize<Configuration>(decrypt.Decrypt(FileName))!;
        }
        else
        {
            Data = new Configuration { Key = Guid.NewGuid().ToString("N").ToUpperInvariant() };
            Save(Data);
        }
    }

    public void Save(IZSConfigurationData data)
    {
        Data = data;
        _encrypt.Encrypt(FileName, JsonSerializer.Serialize(data, data.GetType()));
    }
}

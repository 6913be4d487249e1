using System.Security.Cryptography;
using System.Text;

namespace Bravanor.Commons;

/// <summary>
/// The encodings the suite's data uses: stored secrets (the connection-string password, the serial in Versao) are
/// hex text of the characters XOR-ed with the key; requests to the payment gateway are signed with HMAC-SHA256.
/// </summary>
public static class ZSCryptography
{
    public static string HexToStr(string hex)
    {
        var sb = new StringBuilder();
        for (int i = 0; i + 1 < hex.Length; i += 2)
            sb.Append((char)Convert.ToInt32(hex.Substring(i, 2), 16));
        return sb.ToString();
    }

    public static string Decrypt(this string text, int key) => new(text.Select(c => (char)(c ^ key)).ToArray());

    /// <summary>
    /// Lower-case hex HMAC-SHA256 of the body with the secret.
    /// </summary>
    public static string HashRequest(string body, string secret) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(body)));
}

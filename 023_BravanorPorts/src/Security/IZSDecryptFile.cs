/*
 * Contract that returns the decrypted contents of the named file as a string.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Security;

[Guid("EFE0A6DC-ACE5-40D2-B3C2-633F7959E990")]
public interface IZSDecryptFile
{
    string Decrypt(string fileName);
}

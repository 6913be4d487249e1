/*
 * Contract for encrypting string data and writing it to the named file.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Security;

[Guid("EFE0A6DC-ACE4-4AD2-B3C2-633F7959E990")]
public interface IZSEncryptFile
{
    void Encrypt(string fileName, string data);
}

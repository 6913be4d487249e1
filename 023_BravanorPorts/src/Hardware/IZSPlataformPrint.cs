/*
 * Contract for sending raw bytes to a named operating-system printer, with a copy count and report
 * name.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Hardware;

[Guid("DFC26C8C-522A-4D66-8092-A066E9B68E5F")]
public interface IZSPlataformPrint
{
    void SendToOSPrinter(string printerName, byte[] bytes, int copies, string reportName);
}

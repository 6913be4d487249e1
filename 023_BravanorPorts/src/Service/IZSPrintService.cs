/*
 * Contract to print a text body on a named printer, with a report name, media type and copy count.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Service;

[Guid("44C8B84B-B00E-416B-AD4D-82EFE8938C1E")]
public interface IZSPrintService
{
    void Print(string printerName, string reportName, string mediaType, short copies, string body);
}

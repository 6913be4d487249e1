/*
 * Print implementation used on hosts other than Windows. Every call throws a
 * platform-not-supported exception that names the OS description.
 */
using System.Runtime.InteropServices;
using Serilog;
using Bravanor.Commons;
using Bravanor.Ports.Hardware;

namespace MivoVel.Application.Extensions;

internal class ZSPrintGeneric : IZSPlataformPrint
{
    public void SendToOSPrinter(string printerName, byte[] bytes, int copies, string reportName)
    {
        throw new EZSPlataformNotSupported($"{RuntimeInformation.OSDescription} not supported print method");
    }
}

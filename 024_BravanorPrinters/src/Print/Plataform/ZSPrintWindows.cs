using Bravanor.Commons;
using Bravanor.Ports.Hardware;
using PrideVia.Printing;

namespace Bravanor.Print.Plataform
{
    /// <summary>
    /// Sends the bytes raw to a Windows printer through the spooler (EscPos.Send, shared with 004).
    /// </summary>
    public class ZSPrintWindows : IZSPlataformPrint
    {
        public void SendToOSPrinter(string printerName, byte[] bytes, int copies, string reportName)
        {
            for (int copy = 0; copy < Math.Max(copies, 1); copy++)
                if (!EscPos.Send(printerName, bytes))
                    throw new EZSPrinterException($"{printerName} did not accept the print job {reportName}.");
        }
    }
}

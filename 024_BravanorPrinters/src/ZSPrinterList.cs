/*
 * Brings a printer list in line with the printers installed on the machine. Newly installed
 * printers are added as inactive, and entries whose printer is no longer installed are removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Bravanor.Commons;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Hardware;
using System.Drawing.Printing;

namespace Bravanor.Printers
{
    public class ZSPrinterList : IZSPrinterList, IUpdatableHardware<Printer> {
        List<string> GetInstalledList()
        {
            // On any platform other than Windows or Linux this throws, so Update throws before
            // changing the list.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            }

            throw new EZSPlataformNotSupported($"{RuntimeInformation.OSDescription} not supported for list installed printers");
        }

        public void Update(List<Printer> currentList)
        {
            var installed = GetInstalledList();
            foreach (string printer in installed) {
                    if (!currentList.Where(p => p.Name == printer).Any()) 
                    {
                        Printer nPrinter = new Printer() { Name = printer, Active = false };
                        currentList.Add(nPrinter);
                    }
            }
            // For example, a list [A active, B] with installed [A, C] becomes [A active, C
            // inactive].
            currentList.RemoveAll(p => !installed.Contains(p.Name));
        }
    }
}

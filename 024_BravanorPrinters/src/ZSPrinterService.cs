/*
 * Answers printer-name queries. Active names come from the configured printer list, and the full
 * list comes straight from the operating system's installed printers.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Service;


namespace Bravanor.Printers {
    public class ZSPrinterService : IZSPrinterService
    {
        readonly List<Printer> printers;
        
        public ZSPrinterService(IZSConfigurationFile configurationFile)
        {
            this.printers = configurationFile.Data.Printers;
        }


        public List<String> GetActivePrinters()
        {
            List<string> printers = new List<string>();
            // Names come back in configured order, with inactive entries skipped.
            foreach (Printer p in this.printers) {
                if (p.Active)
                    printers.Add(p.Name);
            }
            return printers;
        }

        public List<string> GetAllPrinters()
        {
            List<string> printers = new List<string>();
            // This ignores configuration and the active flag, so it can include printers that
            // Print would reject.
            foreach(var p in PrinterSettings.InstalledPrinters) {
                printers.Add(p.ToString());
            }
            return printers;
        }
    }

}

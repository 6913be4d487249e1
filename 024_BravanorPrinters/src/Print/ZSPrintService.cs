/*
 * Validates and dispatches a print request to an operating-system printer. Print first checks that
 * the named printer is in the configured printer list and marked active, then checks that the
 * media type is base64 or zsxml, and only then converts the body to bytes. Zsxml bodies go through
 * a tag mapping, and base64 bodies are decoded. The resulting bytes, copy count and report name go
 * to the platform print port.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Service;
using Bravanor.Ports.Hardware;
using Bravanor.Commons;
using Bravanor.Print.Tags;

namespace Bravanor.Printers.Print
{
    public class ZSPrintService : IZSPrintService
    {
        readonly IZSConfigurationService _configuration;
        readonly IZSPlataformPrint _printPlataform;

        public ZSPrintService(IZSConfigurationService configuration, IZSPlataformPrint printPlataform)
        {
            this._configuration = configuration;
            this._printPlataform = printPlataform;
        }

        /// <summary>
        /// The name must match a configured printer exactly, including case, and that entry must be
        /// active; otherwise the request is rejected.
        /// </summary>
        void CheckPrinter(string printerName)
        {
            if (printerName == null || printerName == string.Empty)
                throw new EZSPrinterException("printer header is required");
                
            var pList = this._configuration.GetAll().Printers;
            if (pList.Where(p => (p.Name == printerName) && p.Active ).Count() == 0)
                throw new EZSPrinterException($"{printerName} is not active or could not be found.");        
        }

        void CheckMediaType(string mediaType)
        {
            if (string.IsNullOrEmpty(mediaType))
                throw new EZSInvalidMediaTypeException("Content-Type is required");
            // The type is lowercased before comparison, so "TEXT/PLAIN+BASE64" is accepted as
            // well.
            if ((mediaType.ToLower() != "text/plain+base64") && (mediaType.ToLower() != "text/plain+zsxml"))
                throw new EZSInvalidMediaTypeException($"Content-Type {mediaType} not supported.");
        }

        /// <summary>
        /// Print calls this only after CheckMediaType has passed, so the type is always one of the
        /// two accepted values there.
        /// </summary>
        byte[] BodyToBytes(string body, string mediaType)
        {
            if (mediaType.ToLower() == "text/plain+zsxml")
            {
                IZSTagMapping printTags = new ZSPrintMap(body);
                return printTags.Map();
            }
            else if (mediaType.ToLower() == "text/plain+base64")
            {
                // Invalid base64 makes Convert.FromBase64String throw a FormatException, which is
                // not turned into a printer exception.
                return Convert.FromBase64String(body);
            }
            return Encoding.UTF8.GetBytes(body);    
        }
        
        public void Print(string printerName, string reportName, string mediaType, short copies, string body)
        {
            // The checks come first, so no body is decoded or mapped for an unknown printer or an
            // unsupported type.
            this.CheckPrinter(printerName);
            this.CheckMediaType(mediaType);
            this._printPlataform.SendToOSPrinter(printerName, BodyToBytes(body, mediaType), copies, reportName);
        }
    }
}

/*
 * Contract that lists printer names, either only the active ones or all of them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Service;

[Guid("A8451458-6ED0-41E6-B333-6F53390A3F31")]
public interface IZSPrinterService
{
    List<string> GetActivePrinters();

    List<string> GetAllPrinters();
}

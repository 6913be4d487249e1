using Bravanor.Ports.Configuration;

namespace Bravanor.Ports.Hardware;

/// <summary>
/// Brings a configured printer list in line with the printers installed on the machine.
/// </summary>
public interface IZSPrinterList : IUpdatableHardware<Printer>
{
}

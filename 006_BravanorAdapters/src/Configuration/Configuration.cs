using Bravanor.Ports.Configuration;

namespace Bravanor.Adapters.Configuration;

/// <summary>
/// The host's configuration: its devices, whether it serves requests, and the key the print route expects.
/// </summary>
public class Configuration : IZSConfigurationData
{
    public List<Printer> Printers { get; set; } = new();
    public List<TPA> Tpas { get; set; } = new();
    public List<Scale> Scales { get; set; } = new();
    public List<Cashier> Cashiers { get; set; } = new();
    public bool IsActive { get; set; } = true;
    public string Key { get; set; } = string.Empty;
}

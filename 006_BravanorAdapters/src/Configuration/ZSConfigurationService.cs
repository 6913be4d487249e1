using Bravanor.Commons;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Hardware;
using Bravanor.Ports.Service;

namespace Bravanor.Adapters.Configuration;

public class ZSConfigurationService : IZSConfigurationService
{
    private readonly IZSConfigurationFile _file;
    private readonly IZSPrinterList _printerList;

    public ZSConfigurationService(IZSConfigurationFile file, IZSPrinterList printerList)
    {
        _file = file;
        _printerList = printerList;
    }

    /// <summary>
    /// Brings the printer list in line with the installed printers, saves and returns the configuration.
    /// </summary>
    public IZSConfigurationData GetAll()
    {
        var data = _file.Data;
        _printerList.Update(data.Printers);
        _file.Save(data);
        return data;
    }

    /// <summary>
    /// Sets the active flag of the device named item.name in the list item.id names (Printer, TPA, Scale, Cashier).
    /// </summary>
    public void ChangeItem(ConfigurationItem item)
    {
        var data = _file.Data;
        bool found = Enum.TryParse<ConfigurationItemIdEnum>(item.id, true, out var list) && list switch
        {
            ConfigurationItemIdEnum.Printer => SetActive(data.Printers, p => p.Name, p => p.Active = item.active, item.name),
            ConfigurationItemIdEnum.TPA => SetActive(data.Tpas, t => t.Name, t => t.Active = item.active, item.name),
            ConfigurationItemIdEnum.Scale => SetActive(data.Scales, s => s.Name, s => s.Active = item.active, item.name),
            _ => SetActive(data.Cashiers, c => c.Name, c => c.Active = item.active, item.name),
        };
        if (!found)
            throw new EZSHardwareNotFoundException($"{item.id} {item.name} not found");
        _file.Save(data);
    }

    public void Lock() => SetIsActive(false);

    public void Unlock() => SetIsActive(true);

    private void SetIsActive(bool active)
    {
        var data = _file.Data;
        data.IsActive = active;
        _file.Save(data);
    }

    private static bool SetActive<T>(List<T> items, Func<T, string> name, Action<T> set, string wanted)
    {
        var item = items.FirstOrDefault(i => name(i) == wanted);
        if (item == null) return false;
        set(item);
        return true;
    }
}

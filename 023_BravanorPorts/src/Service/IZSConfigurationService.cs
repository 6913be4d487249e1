/*
 * Contract to read all configuration, change a single item, and lock or unlock the configuration.
 */
using System.Runtime.InteropServices;
using Bravanor.Ports.Configuration;

namespace Bravanor.Ports.Service;

[Guid("83E2DB41-8C09-49D4-974D-2DB7F3794022")]
public interface IZSConfigurationService
{
    IZSConfigurationData GetAll();
    void ChangeItem(ConfigurationItem item);
    void Lock();
    void Unlock();
}

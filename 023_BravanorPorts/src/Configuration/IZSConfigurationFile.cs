/*
 * Contract for a store that exposes the current configuration data and saves a replacement for it.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Configuration;

[Guid("0EB05A9C-0D55-4C2B-89A7-3804B285393E")]
public interface IZSConfigurationFile
{
    void Save(IZSConfigurationData data);
    IZSConfigurationData Data { get; }
}

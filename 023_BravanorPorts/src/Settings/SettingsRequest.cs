/*
 * Settings request for a required posto, with an optional device type and model.
 */
using Bravanor.Ports.Service;

namespace Bravanor.Ports.Settings;

public class SettingsRequest
{ 
    public required int Posto { get; set; }

    public string DeviceType { get; set; } = null;

    public DeviceModelEnum? DeviceModel { get; set; }
}

/*
 * Carries one configuration item change: its id, name and active flag.
 */
namespace Bravanor.Ports.Service;

public class ConfigurationItem
{
    public string id { get; set; }
    public string name { get; set; }
    public bool active { get; set; }
}

/*
 * Carries a single message string as a settings response.
 */
namespace Bravanor.Ports.Settings;

public class SettingsResponse
{
    public string Message { get; set; }
}

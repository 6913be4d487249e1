/*
 * Adds user-scoped settings to the App settings class. Each value is stored per user and read
 * through the settings indexer. When nothing is saved, the defaults apply: ticket printing off, an
 * empty printer name and the Light theme.
 */
namespace PrideVia.Properties;

/// <summary>The settings 004 adds to 013's: ticket printing, the printer and the theme.</summary>
internal sealed partial class App
{
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("False")]
    public bool print_tickets
    {
        // The cast relies on the stored value being a bool, as the default attribute declares.
        get => (bool)this["print_tickets"];
        set => this["print_tickets"] = value;
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string printer_name
    {
        get => (string)this["printer_name"];
        set => this["printer_name"] = value;
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("Light")]
    public string theme
    {
        get => (string)this["theme"];
        set => this["theme"] = value;
    }
}

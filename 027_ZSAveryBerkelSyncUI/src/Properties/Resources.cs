using System.Drawing;

namespace ZSAveryBerkelSync.UI.Properties;

/// <summary>
/// The images embedded beside this class.
/// </summary>
internal static class Resources
{
    internal static Bitmap admin_win => new(typeof(Resources).Assembly.GetManifestResourceStream("ZSAveryBerkelSync.UI.Properties.admin_win.png")!);
}

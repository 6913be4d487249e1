using System.Windows.Forms;

namespace PrideVia
{
    /// <summary>What the .NET 6+ Windows Forms template generates, for .NET Framework.</summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

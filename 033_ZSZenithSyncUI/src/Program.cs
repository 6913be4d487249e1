using System;
using System.Windows.Forms;

namespace ZSZenithSync.UI;

internal static class Program
{
    /// <summary>
    /// Opens the configuration dialog, the only window this part holds.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new FConfig());
    }
}

using System;
using System.Windows.Forms;

namespace ZSAveryBerkelSync.UI;

internal static class Program
{
    /// <summary>
    /// WinForms windows and common dialogs need a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new FMain());
    }
}

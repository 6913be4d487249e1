using System.Windows;

namespace WaitScreen
{
    /// <summary>
    /// The program: its window is the wait screen the parent process drives.
    /// </summary>
    public partial class App : Application
    {
    }
}

using System;
using System.Windows.Forms;

namespace ZSAveryBerkelSync.UI;

public static class ControlExtensions
{
    /// <summary>
    /// Runs the action on the control's UI thread, invoking when called from another thread.
    /// </summary>
    public static void InvokeEx<T>(this T control, Action<T> action) where T : Control
    {
        if (control.InvokeRequired)
            control.Invoke(() => action(control));
        else
            action(control);
    }
}

using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PrideVia.UI.Wpf.Hosting;

/// <summary>Removes a dialog's title-bar close button (the system menu), so it closes only through its own buttons.</summary>
internal static class WindowChromeHelper
{
    private const int GWL_STYLE = -16;
    private const int WS_SYSMENU = 0x80000;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    public static void HideCloseButton(Window window)
    {
        window.SourceInitialized += (sender, e) =>
        {
            var handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        };
    }
}

/// <summary>Keeps a window inside the screen's work area (the taskbar left free) once it has its size.</summary>
internal static class WorkAreaFitter
{
    public static void Attach(Window window)
    {
        window.Loaded += (sender, e) =>
        {
            var area = SystemParameters.WorkArea;
            window.MaxWidth = area.Width;
            window.MaxHeight = area.Height;
            if (window.Left + window.ActualWidth > area.Right) window.Left = Math.Max(area.Left, area.Right - window.ActualWidth);
            if (window.Top + window.ActualHeight > area.Bottom) window.Top = Math.Max(area.Top, area.Bottom - window.ActualHeight);
        };
    }
}

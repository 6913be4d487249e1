/*
 * Declares the Win32 functions, structs and constants the wait window uses for monitor placement,
 * parent-window tracking and window positioning, plus the progress and visibility state its
 * message handlers share. The constructor builds the XAML content, reads the parent-window
 * arguments, centres the window on a monitor, then subscribes to the dispatcher's thread message
 * filter. That filter passes each unhandled WM_COPYDATA to ProcessCopyData and marks it handled
 * only when the command was accepted, as the window procedure hook does for the same message.
 */
namespace WaitScreen
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Threading;

    public partial class MainWindow : Window
    {
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// With ChangeWindowMessageFilterEx, MSGFLT_ALLOW lets the named message past the
        /// per-window UIPI filter, which otherwise drops WM_COPYDATA sent from a lower-integrity
        /// process.
        /// </summary>
        private const uint MSGFLT_ALLOW = 1;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ChangeWindowMessageFilterEx(nint hwnd, uint msg, uint action, nint changeInfo);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hwnd);

        [DllImport("user32.dll")] private static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, MonitorEnumProc lpfnEnum, nint dwData);
        [DllImport("user32.dll")] private static extern nint MonitorFromWindow(nint hwnd, uint flags);
        [DllImport("user32.dll")] private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);
        [DllImport("shcore.dll")] private static extern int GetDpiForMonitor(nint hMonitor, uint dpiType, ref uint dpiX, ref uint dpiY);
        [DllImport("user32.dll")] private static extern bool GetWindowRect(nint hwnd, out W32RECT lpRect);

        /// <summary>
        /// cbSize must hold the struct size before GetMonitorInfo fills it; rcWork is the monitor
        /// area minus taskbars, in physical pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public uint cbSize; public W32RECT rcMonitor; public W32RECT rcWork; public uint dwFlags; }
        [StructLayout(LayoutKind.Sequential)]
        private struct W32RECT { public int Left, Top, Right, Bottom; }
        private delegate bool MonitorEnumProc(nint hMonitor, nint hdcMonitor, nint lprcMonitor, nint dwData);

        private const uint MONITOR_DEFAULTTOPRIMARY = 0x1;
        private const uint MONITOR_DEFAULTTONEAREST = 0x2;
        private const uint MDT_EFFECTIVE_DPI = 0;

        [DllImport("user32.dll")]
        private static extern nint SetWinEventHook(uint eventMin, uint eventMax,
            nint hmodWinEventProc, WinEventProc lpfnWinEventProc,
            uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(nint hWinEventHook);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern nint GetAncestor(nint hwnd, uint gaFlags);

        [DllImport("user32.dll")]
        private static extern nint GetParent(nint hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(nint hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(nint hWnd, out W32RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(nint hWnd, ref W32POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter,
            int x, int y, int cx, int cy, uint uFlags);

        private const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        private const uint WINEVENT_OUTOFCONTEXT = 0x0000;
        private const int OBJID_WINDOW = 0;
        private const uint GA_ROOT = 2;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Zero means no parent: ReadParentArgs resets it when the command-line handle is absent or
        /// not a window, and the tracking methods return early on zero.
        /// </summary>
        private nint _parentHwnd = IntPtr.Zero;
        private nint _winEventHook = IntPtr.Zero;
        /// <summary>
        /// Keeps the delegate passed to SetWinEventHook reachable, so the garbage collector cannot
        /// reclaim it while the unmanaged hook still calls it.
        /// </summary>
        private WinEventProc _winEventProc;
        private delegate void WinEventProc(nint hWinEventHook, uint eventType, nint hwnd,
            int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        [StructLayout(LayoutKind.Sequential)]
        private struct W32POINT { public int X, Y; }

        // ── Debug log (escrito ao lado do exe) ─────────────────────────────────
        private static readonly string _logPath = System.IO.Path.Combine(
            AppContext.BaseDirectory, "waitscreen_debug.log");

        /// <summary>
        /// Calls are removed from builds without the DEBUG symbol; each line gets a millisecond
        /// timestamp, and any I/O failure is swallowed so logging never throws into a message
        /// handler.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DbgLog(string msg)
        {
            try
            {
                System.IO.File.AppendAllText(_logPath,
                    $"{DateTime.Now:HH:mm:ss.fff}  {msg}{Environment.NewLine}");
            }
            catch { }
        }

        /// <summary>
        /// Main progress: _pbValue counts accepted text messages up to _pbMax, and
        /// _progressPercentOnly picks the percentage text Pb over the bar PbBar.
        /// </summary>
        private double _pbMax = 100;
        private double _pbValue;
        private bool _progressPercentOnly;
        /// <summary>
        /// Secondary bar counter; a max of zero turns off its counting in UpdateBarra.
        /// </summary>
        private double _pbBarraMax = 100;
        private double _pbBarraValue;
        /// <summary>
        /// _readyToShow stays false until the first config or message and blocks WM_SHOWWINDOW;
        /// _isHidden marks a hide command so the next message shows the window again.
        /// </summary>
        private bool _readyToShow;
        private bool _isHidden;
        private bool _parentIsChildMode;

        /// <summary>
        /// InitializeComponent has to run first because CenterOnOwnerMonitor reads Width and Height
        /// from the loaded XAML.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ReadParentArgs();
            CenterOnOwnerMonitor();

            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
        }

        private void OnThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
        {
            if (handled || msg.message != WM_COPYDATA) return;
            handled = ProcessCopyData(msg.lParam);
        }
    }
}

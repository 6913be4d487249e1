namespace PrideVia.UI.Wpf.Hosting;

/// <summary>
/// Plain window-property settings applied when a window is shown.
/// </summary>
/// <param name="KeepWindowsOnTop">
/// Floats the window above other windows.
/// </param>
public sealed record WpfWindowOptions(bool KeepWindowsOnTop);

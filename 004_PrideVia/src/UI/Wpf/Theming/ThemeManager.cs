/*
 * Loads the saved theme, merges that theme's resource dictionary into the application, and
 * remembers it so a later switch can replace it. The current theme is also applied to each
 * window's native title bar through DWM, with a frame refresh so the change shows at once.
 * Initialize should run before SetTheme, which skips work only when a dictionary is already
 * merged.
 */
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PrideVia.UI.Wpf.Theming;

internal static class ThemeManager
{
    /// <summary>
    /// This attribute id is tried first; the one below is used only when that call fails.
    /// </summary>
    private const int DwmUseImmersiveDarkMode = 20;
    private const int DwmUseImmersiveDarkModeBefore20H1 = 19;
    private const uint SwpNoSize = 0x0001;
    private const uint SwpNoMove = 0x0002;
    private const uint SwpNoZOrder = 0x0004;
    private const uint SwpNoActivate = 0x0010;
    private const uint SwpFrameChanged = 0x0020;
    /// <summary>
    /// Holds the theme dictionary currently merged into the application, and stays null until the
    /// first Apply.
    /// </summary>
    private static ResourceDictionary? _dictionary;

    public static AppTheme Current { get; private set; } = AppTheme.Light;

    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(
        IntPtr window,
        int attribute,
        ref int value,
        int size);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(
        IntPtr window,
        IntPtr insertAfter,
        int x,
        int y,
        int width,
        int height,
        uint flags);

    public static void Initialize(Application application)
    {
        Apply(application, LoadSavedTheme());
    }

    public static void SetTheme(AppTheme theme)
    {
        // The very first call applies even a matching theme, because no dictionary has been merged
        // yet.
        if (theme == Current && _dictionary is not null)
        {
            return;
        }

        Apply(Application.Current, theme);
        // The enum name stored here is what LoadSavedTheme later parses back, ignoring case.
        PrideVia.Properties.App.Default.theme = theme.ToString();
        PrideVia.Properties.App.Default.Save();
    }

    public static void Attach(Window window)
    {
        // The handle stays zero until the window's source is initialized, so the title bar update
        // is deferred until then.
        IntPtr handle = new WindowInteropHelper(window).Handle;
        if (handle != IntPtr.Zero)
        {
            ApplyTitleBar(window);
            return;
        }

        window.SourceInitialized += (_, _) => ApplyTitleBar(window);
    }

    private static AppTheme LoadSavedTheme()
    {
        try
        {
            // TryParse also accepts numeric text, so IsDefined rejects something like "7" when no
            // member has that value; both failures fall back to Light.
            return Enum.TryParse(PrideVia.Properties.App.Default.theme, true, out AppTheme parsed)
                && Enum.IsDefined(parsed)
                    ? parsed
                    : AppTheme.Light;
        }
        catch (ConfigurationException)
        {
            return AppTheme.Light;
        }
    }

    private static void Apply(Application? application, AppTheme theme)
    {
        // The path comes from the enum name, so Dark resolves to Themes/Dark.xaml.
        var dictionary = new ResourceDictionary
        {
            Source = new Uri(
                $"pack://application:,,,/Solneren;component/UI/Wpf/Resources/Themes/{theme}.xaml",
                UriKind.Absolute)
        };

        var merged = application!.Resources.MergedDictionaries;
        // The new dictionary is added before the old one is removed, so dynamic resource lookups
        // always find a theme.
        merged.Add(dictionary);
        if (_dictionary is not null)
        {
            merged.Remove(_dictionary);
        }

        _dictionary = dictionary;
        Current = theme;

        // Windows that are already open get their title bar refreshed for the new theme.
        foreach (Window window in application.Windows)
        {
            ApplyTitleBar(window);
        }
    }

    private static void ApplyTitleBar(Window window)
    {
        IntPtr handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        // 1 turns the dark title bar on and 0 turns it off.
        int value = Current == AppTheme.Dark ? 1 : 0;
        int result = DwmSetWindowAttribute(
            handle,
            DwmUseImmersiveDarkMode,
            ref value,
            sizeof(int));
        // A nonzero HRESULT from the newer attribute id triggers a retry with the older id.
        if (result != 0)
        {
            DwmSetWindowAttribute(
                handle,
                DwmUseImmersiveDarkModeBefore20H1,
                ref value,
                sizeof(int));
        }

        // FrameChanged forces the frame to redraw without moving, resizing, reordering or
        // activating the window, so the new title bar colour appears immediately.
        SetWindowPos(
            handle,
            IntPtr.Zero,
            0,
            0,
            0,
            0,
            SwpNoMove | SwpNoSize | SwpNoZOrder | SwpNoActivate | SwpFrameChanged);
    }
}

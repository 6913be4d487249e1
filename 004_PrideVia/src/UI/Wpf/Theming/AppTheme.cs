namespace PrideVia.UI.Wpf.Theming;

/// <summary>Application theme.</summary>
public enum AppTheme
{
    /// <summary>Light theme.</summary>
    Light,

    /// <summary>Dark theme.</summary>
    Dark
}

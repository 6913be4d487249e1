namespace PrideVia.UI.Wpf.Theming;

/// <summary>Semantic surface color.</summary>
public enum SurfaceTone
{
    /// <summary>Fault surface.</summary>
    Danger,

    /// <summary>Attention or caution surface.</summary>
    Warning,

    /// <summary>Successful operation or ready state.</summary>
    Success,

    /// <summary>Neutral status context.</summary>
    Info
}

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>Collect ticket type selected by the operator.</summary>
public enum CollectMode
{
    /// <summary>Normal collect.</summary>
    Normal,

    /// <summary>Custom watermark collect.</summary>
    CustomWatermark,

    /// <summary>Watermark collect.</summary>
    Watermark,

    /// <summary>Cassette collect.</summary>
    Cassette
}

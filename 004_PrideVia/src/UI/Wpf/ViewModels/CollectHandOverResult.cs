namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>Collect hand-over outcome.</summary>
public enum CollectHandOverResult
{
    /// <summary>Completed.</summary>
    Done,

    /// <summary>Operator declined.</summary>
    Abandoned,

    /// <summary>Failed.</summary>
    Failed
}

namespace PrideVia.UI.Wpf.Views;

/// <summary>
/// Message dialog emphasis.
/// </summary>
public enum MessageDialogKind
{
    /// <summary>
    /// Informational emphasis.
    /// </summary>
    Information,
    Warning,
    Error,
    /// <summary>
    /// Critical emphasis for a confirmation prompt.
    /// </summary>
    ConfirmCritical
}

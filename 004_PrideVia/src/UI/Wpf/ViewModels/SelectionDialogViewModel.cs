namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// View model for selecting a numeric or text option from a list.
/// </summary>
public sealed record SelectionOptionViewModel(int Value, string Text, bool IsEnabled = true);

/// <summary>
/// View model for simple selection dialogs that return only an index value.
/// </summary>
public sealed class SelectionDialogViewModel
{
    /// <summary>
    /// Initializes a selection dialog view model.
    /// </summary>
    /// <param name="title">The dialog title.</param>
    /// <param name="options">The selectable options.</param>
    /// <param name="cancelText">The optional cancel button text.</param>
    public SelectionDialogViewModel(string title, IReadOnlyList<SelectionOptionViewModel> options, string cancelText = null)
    {
        Title = title;
        // The list is stored as given; Selection starts at 0 and is never checked against the
        // list's bounds.
        Options = options;
        // A null or empty cancelText leaves CanCancel false, so no cancel button is offered.
        CancelText = cancelText;
    }

    /// <summary>
    /// Gets the dialog title.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Gets the selectable options.
    /// </summary>
    public IReadOnlyList<SelectionOptionViewModel> Options { get; }

    /// <summary>
    /// Gets the optional cancel text.
    /// </summary>
    public string CancelText { get; }

    /// <summary>
    /// Gets a value indicating whether the dialog should display a cancel button.
    /// </summary>
    public bool CanCancel => !string.IsNullOrEmpty(CancelText);

    /// <summary>
    /// Gets or sets the selected option index.
    /// </summary>
    /// <remarks>For simple selection dialogs this is the only value returned to callers.</remarks>
    public int Selection { get; set; }
}

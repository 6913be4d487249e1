using System.Windows;

namespace PrideVia.UI.Wpf.Hosting;

/// <summary>
/// Central WPF UI-thread dispatch.
/// </summary>
public interface IWpfUiHost
{
    /// <summary>Invokes an action on the WPF Dispatcher and awaits completion.</summary>
    Task InvokeAsync(Action action);

    /// <summary>Invokes a function on the WPF Dispatcher and returns the result.</summary>
    Task<T> InvokeAsync<T>(Func<T> function);

    /// <summary>
    /// Creates and shows a WPF Window as a dialog.
    /// </summary>
    Task<bool?> ShowDialogAsync(Func<Window> windowFactory);
}

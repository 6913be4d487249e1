/*
 * Shows modal dialogs through the UI host and turns each dialog's outcome into a plain value. Each
 * public method hands the host a factory lambda that builds a window, passes it through Prepare,
 * and, where a value is needed, stores it in a captured local. Once the dialog returns, the value
 * is read from that window's view model. Number pickers yield null unless the dialog result is
 * true. Selection dialogs return the chosen option id, or a fixed default when the result is not
 * true. Device and origin options are enabled or flagged from the bill and coin models held in the
 * app state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;
using PrideVia.UI.Wpf.Views;
using PrideVia.UI.Wpf.Theming;

namespace PrideVia.UI.Wpf.Services;

public sealed class WpfDialogService : IWpfDialogService
{
    /// <summary>
    /// Dialogs are shown by giving this host a factory rather than a ready window, so construction
    /// happens wherever the host runs it.
    /// </summary>
    private readonly IWpfUiHost _uiHost;
    private readonly IAppState _appState;
    private readonly WpfWindowOptions _windowOptions;

    public WpfDialogService(IWpfUiHost uiHost, IAppState appState, WpfWindowOptions windowOptions)
    {
        _uiHost = uiHost;
        _appState = appState;
        _windowOptions = windowOptions;
    }

    public async Task<decimal?> PickDecimalAsync(string title, string caption, decimal value, decimal maximum)
    {
        NumberPickerWindow? window = null;
        // The window is assigned inside the factory so its view model can be read after the await;
        // the null-forgiving use below relies on the factory having run whenever the result is
        // true.
        bool? result = await _uiHost.ShowDialogAsync(() =>
            window = Prepare(new NumberPickerWindow(new NumberPickerViewModel(title, caption, value, maximum))))
            .ConfigureAwait(false);
        // Both false and null results map to null, so a cancelled dialog and a dismissed one look
        // the same to the caller.
        return result == true ? window!.ViewModel.DecimalValue : null;
    }

    public async Task<int?> PickIntegerAsync(string title, string caption, int value, int maximum)
    {
        NumberPickerWindow? window = null;
        bool? result = await _uiHost.ShowDialogAsync(() =>
            window = Prepare(new NumberPickerWindow(new NumberPickerViewModel(title, caption, value, maximum))))
            .ConfigureAwait(false);
        return result == true ? window!.ViewModel.IntegerValue : null;
    }

    /// <summary>
    /// With canCancel false there is no cancel button, and any non-true result falls back to 1, the
    /// first option.
    /// </summary>
    public Task<int> SelectExchangeModeAsync() => ShowSelectionAsync(
        PrideVia.Properties.LocalizedText.Get("WpfChangeMode"),
        new[]
        {
            new SelectionOptionViewModel(1, PrideVia.Properties.LocalizedText.Get("WpfAutomatic")),
            new SelectionOptionViewModel(2, PrideVia.Properties.LocalizedText.Get("WpfCustom"))
        },
        defaultSelection: 1,
        canCancel: false);

    /// <summary>
    /// The bills option gets false as its third argument when the bill model is "RBW-50", while the
    /// coin option passes none. A non-true result returns 0, which matches neither option id, so
    /// callers can tell it apart.
    /// </summary>
    public Task<int> SelectUnlockDeviceAsync() => ShowSelectionAsync(
        PrideVia.Properties.LocalizedText.Get("WpfSelectDevice"),
        new[]
        {
            new SelectionOptionViewModel(1,
                PrideVia.Properties.LocalizedText.Get("WpfBills") + " (" + _appState.RBWModel + ")",
                _appState.RBWModel != "RBW-50"),
            new SelectionOptionViewModel(2,
                PrideVia.Properties.LocalizedText.Get("WpfCoins") + " (" + _appState.RCWModel + ")")
        },
        defaultSelection: 0);

    /// <summary>
    /// Same as the unlock choice, except the coin option also gets a flag, which is false for
    /// "RCW-50".
    /// </summary>
    public Task<int> SelectLockDeviceAsync() => ShowSelectionAsync(
        PrideVia.Properties.LocalizedText.Get("WpfSelectDevice"),
        new[]
        {
            new SelectionOptionViewModel(1,
                PrideVia.Properties.LocalizedText.Get("WpfBills") + " (" + _appState.RBWModel + ")",
                _appState.RBWModel != "RBW-50"),
            new SelectionOptionViewModel(2,
                PrideVia.Properties.LocalizedText.Get("WpfCoins") + " (" + _appState.RCWModel + ")",
                _appState.RCWModel != "RCW-50")
        },
        defaultSelection: 0);

    /// <summary>
    /// Only the entrance option is unconditional. For example, RBW-200 with RCW-50 gives true for
    /// option 3 and false for options 2 and 4.
    /// </summary>
    public Task<int> SelectReplenishmentOriginAsync() => ShowSelectionAsync(
        PrideVia.Properties.LocalizedText.Get("WpfSelectOrigin"),
        new[]
        {
            new SelectionOptionViewModel(1, PrideVia.Properties.LocalizedText.Get("WpfEntrance")),
            new SelectionOptionViewModel(2,
                PrideVia.Properties.LocalizedText.Get("WpfBothCassettes"),
                _appState.RBWModel == "RBW-200" && _appState.RCWModel == "RCW-200"),
            new SelectionOptionViewModel(3,
                PrideVia.Properties.LocalizedText.Get("WpfBillsCassette"),
                _appState.RBWModel == "RBW-200"),
            new SelectionOptionViewModel(4,
                PrideVia.Properties.LocalizedText.Get("WpfCoinsCassette"),
                _appState.RCWModel == "RCW-200")
        },
        defaultSelection: 0);

    public async Task<bool> ShowSettingsAsync()
    {
        bool? result = await _uiHost.ShowDialogAsync(() => Prepare(new SettingsWindow(new SettingsViewModel()))).ConfigureAwait(false);
        // A null dialog result counts as false.
        return result == true;
    }

    public async Task<bool> ShowMessageAsync(string message, string title, MessageDialogKind kind)
    {
        bool? result = await _uiHost.ShowDialogAsync(() => Prepare(new MessageDialogWindow(message, title, kind))).ConfigureAwait(false);
        return result == true;
    }

    /// <summary>
    /// The cancel label is passed only when canCancel is set; otherwise the view model receives
    /// null.
    /// </summary>
    private async Task<int> ShowSelectionAsync(
        string title,
        IReadOnlyList<SelectionOptionViewModel> options,
        int defaultSelection = 0,
        bool canCancel = true)
    {
        SelectionDialogWindow? window = null;
        bool? result = await _uiHost.ShowDialogAsync(() => window = Prepare(new SelectionDialogWindow(
                new SelectionDialogViewModel(title, options, canCancel ? PrideVia.Properties.LocalizedText.Get("WpfCancel") : null)))).ConfigureAwait(false);
        // Selection is trusted only on a true result; any other outcome yields defaultSelection.
        return result == true ? window!.ViewModel.Selection : defaultSelection;
    }

    /// <summary>
    /// Runs inside each dialog factory, so every dialog is styled and positioned the same way
    /// before the host shows it.
    /// </summary>
    internal T Prepare<T>(T window) where T : Window
    {
        WindowChromeHelper.HideCloseButton(window);
        WorkAreaFitter.Attach(window);
        ThemeManager.Attach(window);
        // A null Application.Current gives no parent. The window itself is skipped so it can never
        // become its own owner.
        Window? parent = Application.Current?.Windows
            .OfType<Window>()
            .FirstOrDefault(candidate => candidate.IsActive && !ReferenceEquals(candidate, window));
        if (parent != null)
        {
            window.Owner = parent;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            // An unowned dialog takes its always-on-top setting from the window options and
            // centres on the screen instead of on an owner.
            window.Topmost = _windowOptions.KeepWindowsOnTop;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        return window;
    }
}

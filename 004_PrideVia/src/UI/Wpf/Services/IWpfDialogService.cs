using PrideVia.UI.Wpf.Views;

namespace PrideVia.UI.Wpf.Services;

/// <summary>
/// WPF dialog prompts.
/// </summary>
public interface IWpfDialogService
{
    /// <summary>Prompts for a decimal value.</summary>
    Task<decimal?> PickDecimalAsync(string title, string caption, decimal value, decimal maximum);

    /// <summary>Prompts for an integer value.</summary>
    Task<int?> PickIntegerAsync(string title, string caption, int value, int maximum);

    /// <summary>Prompts for the exchange mode.</summary>
    Task<int> SelectExchangeModeAsync();

    /// <summary>Prompts for the device to unlock.</summary>
    Task<int> SelectUnlockDeviceAsync();

    /// <summary>Prompts for the device to lock.</summary>
    Task<int> SelectLockDeviceAsync();

    /// <summary>Prompts for the replenishment origin.</summary>
    Task<int> SelectReplenishmentOriginAsync();

    /// <summary>Shows the WPF settings editor.</summary>
    Task<bool> ShowSettingsAsync();

    /// <summary>Shows a modal message dialog.</summary>
    Task<bool> ShowMessageAsync(string message, string title, MessageDialogKind kind);
}

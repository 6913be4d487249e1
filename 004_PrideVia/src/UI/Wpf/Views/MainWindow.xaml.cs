/*
 * Main operator window that turns each button click into a call on MainViewModel. Only reset,
 * restart and shutdown ask for a critical confirmation first; the other operations run directly.
 * Errors and warnings raised by the view model are shown as modal message dialogs owned by this
 * window. Closing follows the same guard as the other operation windows: user close attempts are
 * cancelled while the view model is busy, but a close requested by the view model is not blocked
 * by that guard. On close the window detaches its three handlers and disposes the view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrideVia.Properties;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class MainWindow : Window
{
    private bool _allowClose;

    public MainWindow(MainViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        ViewModel.ErrorOccurred += OnErrorOccurred;
        ViewModel.WarningOccurred += OnWarningOccurred;
        ViewModel.CloseRequested += OnCloseRequested;
    }

    public MainViewModel ViewModel { get; }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ViewModel.Start();
    }

    private async void OnConnect(object sender, RoutedEventArgs e)
        => await ViewModel.ConnectAsync();

    private async void OnReset(object sender, RoutedEventArgs e)
    {
        if (ConfirmCriticalAction("WpfConfirmMechanicalReset"))
            await ViewModel.ResetAsync();
    }

    private async void OnRestart(object sender, RoutedEventArgs e)
    {
        if (ConfirmCriticalAction("WpfConfirmRestartFcc"))
            await ViewModel.RestartAsync();
    }

    private async void OnShutdown(object sender, RoutedEventArgs e)
    {
        if (ConfirmCriticalAction("WpfConfirmShutdownFcc"))
            await ViewModel.ShutdownAsync();
    }

    private async void OnDeposit(object sender, RoutedEventArgs e)
        => await ViewModel.DepositAsync();

    private async void OnDispense(object sender, RoutedEventArgs e)
        => await ViewModel.DispenseAsync();

    private async void OnExchange(object sender, RoutedEventArgs e)
        => await ViewModel.ExchangeAsync();

    private async void OnReplenish(object sender, RoutedEventArgs e)
        => await ViewModel.ReplenishAsync();

    private async void OnCollect(object sender, RoutedEventArgs e)
        => await ViewModel.CollectAsync();

    private async void OnUnlock(object sender, RoutedEventArgs e)
        => await ViewModel.UnlockAsync();

    private async void OnLock(object sender, RoutedEventArgs e)
        => await ViewModel.LockAsync();

    private async void OnSettings(object sender, RoutedEventArgs e)
        => await ViewModel.SettingsAsync();

    private async void OnHistory(object sender, RoutedEventArgs e)
        => await ViewModel.HistoryAsync();

    private async void OnPrintInventory(object sender, RoutedEventArgs e)
        => await ViewModel.PrintInventoryAsync();

    /// <summary>
    /// Exit is routed to the view model rather than closing directly, and the window's own Close
    /// call lives in OnCloseRequested.
    /// </summary>
    private void OnExit(object sender, RoutedEventArgs e)
        => ViewModel.Close();

    /// <summary>
    /// Returns true only when the operator presses the confirm button. The dialog gives focus and
    /// Enter to cancel, so dismissing it any other way skips the operation.
    /// </summary>
    private bool ConfirmCriticalAction(string messageResourceKey)
    {
        return MessageDialogWindow.Show(
            this,
            LocalizedText.Get(messageResourceKey),
            LocalizedText.Get("WpfConfirmOperationTitle"),
            MessageDialogKind.ConfirmCritical);
    }

    private async void OnDenomination(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: DenominationItemViewModel denomination })
            await ViewModel.DispenseDenominationAsync(denomination);
    }

    /// <summary>
    /// Dialogs are owned by this window, and if it is not visible yet, Show centres them on screen
    /// as topmost instead.
    /// </summary>
    private void OnErrorOccurred(object? sender, string message)
        => MessageDialogWindow.ShowError(this, message);

    private void OnWarningOccurred(object? sender, string message)
        => MessageDialogWindow.ShowWarning(this, message);

    /// <summary>
    /// Setting _allowClose before Close() keeps OnClosing from cancelling this close even if the
    /// view model is still busy.
    /// </summary>
    private void OnCloseRequested(object? sender, EventArgs e)
    {
        _allowClose = true;
        Close();
    }

    /// <summary>
    /// Unsubscribing here releases the window from the view model's events before the view model is
    /// disposed.
    /// </summary>
    private void OnClosed(object? sender, EventArgs e)
    {
        ViewModel.ErrorOccurred -= OnErrorOccurred;
        ViewModel.WarningOccurred -= OnWarningOccurred;
        ViewModel.CloseRequested -= OnCloseRequested;
        ViewModel.Dispose();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_allowClose && ViewModel.IsBusy)
            e.Cancel = true;

        base.OnClosing(e);
    }
}

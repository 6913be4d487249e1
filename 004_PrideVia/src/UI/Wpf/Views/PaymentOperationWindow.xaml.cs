/*
 * Hosts a payment operation whose view model is started in OnLoaded and ends the dialog through
 * CloseRequested. OnAccept and CloseRequested both set _allowClose before DialogResult, so those
 * closes pass OnClosing even while busy. Any other close is refused while IsBusy. Closing detaches
 * the handler and disposes the view model.
 */
using System.ComponentModel;
using System.Windows;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class PaymentOperationWindow : Window
{
    private bool _allowClose;

    public PaymentOperationWindow(PaymentOperationViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        ViewModel.CloseRequested += OnCloseRequested;
    }

    public PaymentOperationViewModel ViewModel { get; }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartAsync();
    }

    private void OnAccept(object sender, RoutedEventArgs e)
    {
        _allowClose = true;
        DialogResult = true;
    }

    /// <summary>
    /// Cancel asks the view model to cancel and does not close the window itself.
    /// </summary>
    private async void OnCancel(object sender, RoutedEventArgs e)
    {
        await ViewModel.CancelAsync();
    }

    private void OnCloseRequested(object? sender, bool accepted)
    {
        _allowClose = true;
        DialogResult = accepted;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        ViewModel.CloseRequested -= OnCloseRequested;
        ViewModel.Dispose();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Never close while an operation is in flight: the dispose would cancel a hardware
        // transaction the operator has not acknowledged.
        if (!_allowClose && ViewModel.IsBusy)
            e.Cancel = true;

        base.OnClosing(e);
    }
}

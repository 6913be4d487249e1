/*
 * Hosts an exchange dialog whose buttons forward straight to ExchangeViewModel, which is started
 * in OnLoaded. The view model ends the dialog by raising CloseRequested with a result. That
 * handler sets DialogResult and also lifts the busy guard in OnClosing. Any other close attempt is
 * refused while the view model reports IsBusy. After closing, the window unsubscribes and disposes
 * the view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class ExchangeWindow : Window
{
    private bool _allowClose;

    public ExchangeWindow(ExchangeViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        ViewModel.CloseRequested += OnCloseRequested;
    }

    public ExchangeViewModel ViewModel { get; }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ViewModel.Start();
    }

    private void OnAutoFill(object sender, RoutedEventArgs e)
        => ViewModel.AutoFill();

    private async void OnDispense(object sender, RoutedEventArgs e)
        => await ViewModel.DispenseAsync();

    private async void OnCancel(object sender, RoutedEventArgs e)
        => await ViewModel.CancelAsync();

    private async void OnSelectDenomination(object sender, RoutedEventArgs e)
    {
        // The button's DataContext is the denomination item it was generated for, and clicks from
        // any other source are ignored.
        if (sender is Button { DataContext: DenominationItemViewModel denomination })
            await ViewModel.SelectDenominationAsync(denomination);
    }

    private void OnCloseRequested(object? sender, bool result)
    {
        _allowClose = true;
        DialogResult = result;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        ViewModel.CloseRequested -= OnCloseRequested;
        ViewModel.Dispose();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Never close while an operation is in flight.
        if (!_allowClose && ViewModel.IsBusy)
            e.Cancel = true;

        base.OnClosing(e);
    }
}

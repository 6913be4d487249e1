/*
 * Hosts the replenishment view model in a dialog, passes load and button events to its async
 * operations, and closes with the DialogResult the view model requests.
 */
using System.Windows;
using System.Windows.Controls;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class ReplenishmentWindow : Window
{
    private bool _allowClose;

    public ReplenishmentWindow(ReplenishmentViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        ViewModel.CloseRequested += OnCloseRequested;
    }

    public ReplenishmentViewModel ViewModel { get; }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartAsync();
    }

    private async void OnFinish(object sender, RoutedEventArgs e)
    {
        await ViewModel.FinishAsync();
    }

    private async void OnCancel(object sender, RoutedEventArgs e)
    {
        await ViewModel.CancelAsync();
    }

    private void OnCloseRequested(object? sender, bool result)
    {
        // Set before DialogResult, because assigning DialogResult closes the dialog and OnClosing
        // must already let it through.
        _allowClose = true;
        DialogResult = result;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        ViewModel.CloseRequested -= OnCloseRequested;
        ViewModel.Dispose();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // A close the view model did not request is refused while an operation runs or Finish is
        // still available.
        if (!_allowClose && (ViewModel.IsBusy || ViewModel.CanFinish))
        {
            e.Cancel = true;
        }

        base.OnClosing(e);
    }
}

/*
 * Settings dialog that saves through its view model on accept and closes without saving on cancel.
 */
using System.Windows;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow(SettingsViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    public SettingsViewModel ViewModel { get; }

    private void OnAccept(object sender, RoutedEventArgs e)
    {
        // If Save throws, DialogResult is never set and the dialog stays open.
        ViewModel.Save();
        DialogResult = true;
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}

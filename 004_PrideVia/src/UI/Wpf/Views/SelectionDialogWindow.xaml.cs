/*
 * Dialog that lets the user pick one numbered option and returns it through the view model's
 * Selection.
 */
using System.Windows;
using System.Windows.Controls;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class SelectionDialogWindow : Window
{
    public SelectionDialogWindow(SelectionDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    public SelectionDialogViewModel ViewModel { get; }

    private void OnSelect(object sender, RoutedEventArgs e)
    {
        // Only a button whose Tag holds an int closes the dialog; any other sender is ignored,
        // while Cancel stores 0.
        if (sender is Button { Tag: int selection })
        {
            ViewModel.Selection = selection;
            DialogResult = true;
        }
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        ViewModel.Selection = 0;
        DialogResult = false;
    }
}

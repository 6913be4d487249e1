/*
 * Window for browsing the transaction history. It passes load, filter and print actions to the
 * view model and turns the view model's error, info and close events into message dialogs or
 * closing the window. Date pickers open a modal calendar dialog, from the calendar button or by a
 * double-click on the field, and take back the chosen date. The handlers attached in the
 * constructor are detached in OnClosed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideVia.UI.Wpf.Theming;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class TransactionHistoryWindow : Window
{
    public TransactionHistoryWindow(TransactionHistoryViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        ApplyColumnHeaders();
        ViewModel.ErrorOccurred += OnErrorOccurred;
        ViewModel.InfoOccurred += OnInfoOccurred;
        ViewModel.CloseRequested += OnCloseRequested;
    }

    private void ApplyColumnHeaders()
    {
        // Headers are read from the view model only once here, so later changes to those texts do
        // not reach the columns.
        ColDate.Header = ViewModel.ColDateText;
        ColOperation.Header = ViewModel.ColOperationText;
        ColEmployee.Header = ViewModel.ColEmployeeText;
        ColDeposited.Header = ViewModel.ColDepositedText;
        ColDispensed.Header = ViewModel.ColDispensedText;
        ColCollected.Header = ViewModel.ColCollectedText;
        ColResult.Header = ViewModel.ColResultText;
    }

    public TransactionHistoryViewModel ViewModel { get; }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartAsync();
    }

    private async void OnFilter(object sender, RoutedEventArgs e)
    {
        await ViewModel.RefreshAsync();
    }

    private async void OnPrintList(object sender, RoutedEventArgs e)
    {
        await ViewModel.PrintListingAsync();
    }

    private async void OnPrintReport(object sender, RoutedEventArgs e)
    {
        await ViewModel.PrintReportAsync();
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        ViewModel.Close();
    }

    private void OnCalendarButtonClick(object sender, RoutedEventArgs e)
    {
        // The calendar button sits inside the picker's template, so its
        // TemplatedParent is the owning DatePicker.
        if (sender is FrameworkElement { TemplatedParent: DatePicker picker })
        {
            ShowCalendarFor(picker);
        }
    }

    private void OnDateFieldDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DatePicker picker)
        {
            return;
        }

        ShowCalendarFor(picker);
        // Marked handled so the double-click goes no further once the calendar has been shown.
        e.Handled = true;
    }

    private void ShowCalendarFor(DatePicker picker)
    {
        if (!picker.IsEnabled)
        {
            return;
        }

        // The dialog starts at the picker's current date, is owned by this window and copies its
        // Topmost flag so it is not hidden behind a topmost history window.
        var dialog = new CalendarDialogWindow(picker.SelectedDate)
        {
            Owner = this,
            Topmost = Topmost
        };
        ThemeManager.Attach(dialog);
        // The picker changes only when the dialog is accepted with a date; closing it or returning
        // no date keeps the old value.
        if (dialog.ShowDialog() == true && dialog.SelectedDate is { } selected)
        {
            picker.SelectedDate = selected;
        }
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        Close();
    }

    private void OnErrorOccurred(object? sender, string message)
    {
        MessageDialogWindow.ShowError(this, message);
    }

    private void OnInfoOccurred(object? sender, string message)
    {
        MessageDialogWindow.Show(this, message, ViewModel.Title, MessageDialogKind.Information);
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Detaching here stops the view model's events from holding references to this closed
        // window.
        ViewModel.ErrorOccurred -= OnErrorOccurred;
        ViewModel.InfoOccurred -= OnInfoOccurred;
        ViewModel.CloseRequested -= OnCloseRequested;
    }
}

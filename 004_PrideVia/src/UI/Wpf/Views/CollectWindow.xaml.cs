/*
 * Shows a CollectViewModel as a modal collection dialog and passes button clicks to it. A preset
 * button's Tag is turned into a fill percentage, and a denomination button passes its bound item.
 * The view model's errors appear as message boxes. CloseRequested sets the DialogResult. The
 * window refuses to close while the view model is busy, but otherwise the X closes it without a
 * result. On close, the window unsubscribes and disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrideVia.UI.Wpf.Controls;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views
{
    /// <summary>
    /// View do fluxo de recolha. Apenas encaminha os cliques —
    /// toda a lógica vive em <see cref="CollectViewModel"/>.
    /// </summary>
    public partial class CollectWindow : Window
    {
        /// <summary>
        /// Set only by CloseRequested, so a requested close goes through even while the view model
        /// is busy.
        /// </summary>
        private bool _allowClose;

        public CollectWindow(CollectViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            ViewModel.CloseRequested += OnCloseRequested;
            ViewModel.ErrorOccurred += OnErrorOccurred;
        }

        public CollectViewModel ViewModel { get; }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await ViewModel.StartAsync();
        }

        private async void OnCollect(object sender, RoutedEventArgs e)
        {
            await ViewModel.CollectAsync();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ViewModel.Close();
        }

        private void OnPreset(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // A Tag written in XAML usually arrives as a string, e.g. "50" parses to 50 and
                // calls FillPercentage(50). A non-numeric string or another type does nothing.
                if (button.Tag is string s && int.TryParse(s, out int p))
                {
                    ViewModel.FillPercentage(p);
                }
                else if (button.Tag is int pvalue)
                {
                    // Also accepts a Tag already boxed as an int.
                    ViewModel.FillPercentage(pvalue);
                }
            }
        }

        /// <summary>
        /// Encaminha a denominação clicada para o view model.
        /// </summary>
        private async void OnSelectDenomination(object sender, RoutedEventArgs e)
        {
            // Inside the denominations template each button's DataContext is its item. Clicks from
            // buttons bound to anything else are ignored.
            if (sender is Button button && button.DataContext is DenominationItemViewModel vm)
            {
                await ViewModel.SelectDenominationAsync(vm);
            }
        }

        private void OnCloseRequested(object sender, bool result)
        {
            _allowClose = true;
            // The view model's flag becomes the value ShowDialog returns.
            DialogResult = result;
        }

        private void OnErrorOccurred(object sender, string message)
        {
            MessageDialogWindow.ShowError(this, message);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ViewModel.CloseRequested -= OnCloseRequested;
            ViewModel.ErrorOccurred -= OnErrorOccurred;
            // The window owns the view model from here on and disposes it after closing.
            ViewModel.Dispose();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Unlike the hand-over window, the X closes the window freely when the view model is
            // not busy, and ShowDialog then returns false.
            if (!_allowClose && ViewModel.IsBusy)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}

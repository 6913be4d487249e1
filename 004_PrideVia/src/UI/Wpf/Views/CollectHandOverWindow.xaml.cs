/*
 * Shows a CollectHandOverViewModel as a modal dialog for closing the last collection. Loaded
 * starts the view model. Its error and warning events open message boxes owned by this window, and
 * CloseRequested supplies the DialogResult. Every close attempt, including the Close button and
 * the title-bar X, goes through ViewModel.Close, so the view model alone decides whether and how
 * the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views
{
    /// <summary>
    /// View para fechar a ultima recolha feita por esta aplicacao.
    /// </summary>
    public partial class CollectHandOverWindow : Window
    {
        /// <summary>
        /// Becomes true only when the view model raises CloseRequested.
        /// </summary>
        private bool _allowClose;

        public CollectHandOverWindow(CollectHandOverViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            ViewModel.CloseRequested += OnCloseRequested;
            ViewModel.ErrorOccurred += OnErrorOccurred;
            ViewModel.WarningOccurred += OnWarningOccurred;
        }

        public CollectHandOverViewModel ViewModel { get; }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await ViewModel.StartAsync();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ViewModel.Close();
        }

        private void OnCloseRequested(object sender, bool result)
        {
            _allowClose = true;
            // This triggers OnClosing, which lets the close through because _allowClose is now
            // true.
            DialogResult = result;
        }

        private void OnErrorOccurred(object sender, string message)
        {
            // Modal, so the window waits until the operator acknowledges the message.
            MessageDialogWindow.ShowError(this, message);
        }

        private void OnWarningOccurred(object sender, string message)
        {
            MessageDialogWindow.ShowWarning(this, message);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ViewModel.CloseRequested -= OnCloseRequested;
            ViewModel.ErrorOccurred -= OnErrorOccurred;
            ViewModel.WarningOccurred -= OnWarningOccurred;
            // Handlers are removed before disposal so a late event cannot reach a closed window.
            ViewModel.Dispose();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Any close the view model did not request, including the title-bar X, is passed
            // to ViewModel.Close, which decides the result, and is cancelled unless granted there.
            if (!_allowClose)
            {
                e.Cancel = true;
                ViewModel.Close();
                // _allowClose is read again because ViewModel.Close may have raised CloseRequested
                // in between; if it did not, the window stays open.
                e.Cancel = !_allowClose;
            }

            base.OnClosing(e);
        }
    }
}

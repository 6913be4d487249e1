/*
 * Shows a CashInViewModel as a modal deposit dialog. The window starts the view model on Loaded
 * and passes Finish and Cancel clicks to it. It closes only when the view model raises
 * CloseRequested, whose flag becomes the DialogResult. Any other close is refused while the view
 * model is busy or has a deposit ready to finish. After closing, the window detaches itself and
 * disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views
{
    /// <summary>
    /// View para receber um valor do operador e alimentar o depósito do equipamento.
    /// </summary>
    public partial class CashInWindow : Window
    {
        /// <summary>
        /// Set only from CloseRequested, and it lets that close pass through OnClosing.
        /// </summary>
        private bool _allowClose;

        public CashInWindow(CashInViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            ViewModel.CloseRequested += OnCloseRequested;
        }

        public CashInViewModel ViewModel { get; }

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

        private void OnCloseRequested(object sender, bool accepted)
        {
            _allowClose = true;
            // Setting DialogResult closes the window, so OnClosing sees _allowClose already set to
            // true.
            DialogResult = accepted;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ViewModel.CloseRequested -= OnCloseRequested;
            // The window disposes the view model it was given, so that view model cannot be reused
            // after the dialog closes.
            ViewModel.Dispose();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Nao permitir fecho com a janela X enquanto ha depositos pendentes.
            if (!_allowClose && (ViewModel.IsBusy || ViewModel.CanFinish))
            {
                // When the view model is idle and has nothing to finish, the X closes the window,
                // and ShowDialog returns false.
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}

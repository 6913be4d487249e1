using System.Windows;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views
{
    /// <summary>
    /// Janela modal de ligação ao equipamento.
    /// <para>Bloqueia a interacção enquanto a ligação está em curso e fecha com o resultado.</para>
    /// </summary>
    public partial class ConnectionProgressWindow : Window
    {
        public ConnectionProgressWindow(ConnectionProgressViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
        }

        public ConnectionProgressViewModel ViewModel { get; }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // DialogResult é true devido a ligação com sucesso, false para qualquer outro caso
            bool connected = await ViewModel.StartAsync();
            // Assigning DialogResult closes the window, so it stays open exactly as long as
            // StartAsync runs.
            DialogResult = connected;
        }
    }
}

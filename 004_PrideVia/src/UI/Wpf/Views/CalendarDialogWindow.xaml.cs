using System.Windows;
using PrideVia.Properties;

namespace PrideVia.UI.Wpf.Views
{
    /// <summary>
    /// Janela modal de selecção de data.
    /// <para>Fecha automaticamente ao seleccionar um dia no calendário.</para>
    /// </summary>
    public partial class CalendarDialogWindow : Window
    {
        public CalendarDialogWindow(System.DateTime? selectedDate)
        {
            InitializeComponent();
            // The window binds to its own Caption and button texts.
            DataContext = this;

            if (selectedDate.HasValue)
            {
                PickerCalendar.SelectedDate = selectedDate;
                // DisplayDate is set as well, so the calendar opens on the month of the preset
                // date instead of the current month.
                PickerCalendar.DisplayDate = selectedDate.Value;
            }
        }

        /// <summary>Título exibido na barra da janela para o operador.</summary>
        public string Caption
        {
            get { return LocalizedText.Get("WpfSelectDate", "Escolher data"); }
        }

        /// <summary>Texto do botão principal alinhado com a aplicação.</summary>
        public string AcceptText
        {
            get { return LocalizedText.Get("WpfAccept", null); }
        }

        /// <summary>Texto do botão de cancelamento alinhado com a aplicação.</summary>
        public string CancelText
        {
            get { return LocalizedText.Get("WpfCancel", null); }
        }

        /// <summary>Resultado real a devolver para o controlo que abriu o calendário.</summary>
        public System.DateTime? SelectedDate { get; private set; }

        /// <summary>
        /// Confirma imediatamente a data ao seleccionar uma data no calendário.
        /// <para>Usado para fechar o popup com um clique único sem depender só do botão OK.</para>
        /// </summary>
        private void OnSelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Setting SelectedDate in the constructor raises this event before the window is
            // shown. Without this guard the dialog would try to close itself at once.
            if (!IsLoaded)
                return;

            Confirm();
        }

        /// <summary>Confirma a data seleccionada como resultado final.</summary>
        private void OnAccept(object sender, RoutedEventArgs e)
        {
            Confirm();
        }

        /// <summary>Fecha a janela sem devolver uma data.</summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>Resolve a data final e fecha a janela modal.</summary>
        private void Confirm()
        {
            // Accept with no day chosen does nothing, and the window stays open.
            if (!PickerCalendar.SelectedDate.HasValue)
                return;

            SelectedDate = PickerCalendar.SelectedDate;
            // Assigning DialogResult closes the modal window, and ShowDialog returns true.
            DialogResult = true;
        }
    }
}

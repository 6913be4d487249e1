/*
 * A modal number entry window over NumberPickerViewModel. Accept and Cancel set DialogResult, and
 * mapped keyboard keys are fed to the view model as single characters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.ViewModels;

namespace PrideVia.UI.Wpf.Views;

public partial class NumberPickerWindow : Window
{
    // Hardware keypad support: dual codes cover the numpad and the main number row.
    private static readonly IReadOnlyDictionary<Key, string> CharacterKeys = new Dictionary<Key, string>
    {
        [Key.NumPad0] = "0", [Key.D0] = "0",
        [Key.NumPad1] = "1", [Key.D1] = "1",
        [Key.NumPad2] = "2", [Key.D2] = "2",
        [Key.NumPad3] = "3", [Key.D3] = "3",
        [Key.NumPad4] = "4", [Key.D4] = "4",
        [Key.NumPad5] = "5", [Key.D5] = "5",
        [Key.NumPad6] = "6", [Key.D6] = "6",
        [Key.NumPad7] = "7", [Key.D7] = "7",
        [Key.NumPad8] = "8", [Key.D8] = "8",
        [Key.NumPad9] = "9", [Key.D9] = "9",
        [Key.Decimal] = ".", [Key.OemPeriod] = ".", [Key.OemComma] = ".",
        [Key.Back] = "DEL"
    };

    public NumberPickerWindow(NumberPickerViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    public NumberPickerViewModel ViewModel { get; }

    private void OnAccept(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The comma key and both period keys all map to "." and Backspace maps to "DEL". Modifiers
        // are not checked, so Shift with a digit key still yields the digit.
        if (!CharacterKeys.TryGetValue(e.Key, out var character))
            return;

        ViewModel.AddCharacter(character);
        // Only mapped keys are marked handled, so Enter, Escape and other keys keep their normal
        // window behaviour.
        e.Handled = true;
    }
}

/*
 * A themed modal message box with error, warning and critical-confirmation looks and a fallback
 * informational style. The static Show builds the dialog, decorates it, and either gives it an
 * owner or places it centred and topmost on screen. It reports true only when the dialog closes
 * with DialogResult true, which only OnAccept sets. ShowError and ShowWarning are shortcuts that
 * supply a localised title and the matching kind.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideVia.Properties;
using PrideVia.UI.Wpf.Hosting;
using PrideVia.UI.Wpf.Theming;

namespace PrideVia.UI.Wpf.Views;

public partial class MessageDialogWindow : Window
{
    /// <summary>
    /// Kept separately so Ctrl+C can copy the message together with Title.
    /// </summary>
    private readonly string _message;

    public MessageDialogWindow(string message, string title, MessageDialogKind kind)
    {
        _message = message;
        InitializeComponent();
        Title = title;
        HeadingText.Text = title;
        MessageText.Text = message;
        ApplyKind(kind);
    }

    // Shows modally. When the owner is not visible yet, the dialog is centred on screen
    // and made topmost so it never disappears behind the owner window.
    public static bool Show(Window owner, string message, string title, MessageDialogKind kind)
    {
        var dialog = new MessageDialogWindow(message, title, kind);
        // Decoration happens before ShowDialog so the hidden close button, work-area fitting and
        // theme are in place when the window first appears.
        Decorate(dialog);

        if (owner.IsVisible)
        {
            dialog.Owner = owner;
        }
        else
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.Topmost = true;
        }

        // ShowDialog returns null or false when the window closes without OnAccept, so both count
        // as not accepted.
        return dialog.ShowDialog() == true;
    }

    public static bool ShowError(Window owner, string message)
    {
        return Show(owner, message, LocalizedText.Get("Error"), MessageDialogKind.Error);
    }

    public static bool ShowWarning(Window owner, string message)
    {
        return Show(owner, message, LocalizedText.Get("WpfWarning"), MessageDialogKind.Warning);
    }

    private static void Decorate(Window dialog)
    {
        WindowChromeHelper.HideCloseButton(dialog);
        WorkAreaFitter.Attach(dialog);
        ThemeManager.Attach(dialog);
    }

    private void ApplyKind(MessageDialogKind kind)
    {
        // Any kind without its own arm gets the last, info-styled glyph and brushes.
        var (icon, background, foreground) = kind switch
        {
            MessageDialogKind.Error => ("\uE783", "DangerSoftBrush", "DangerForegroundBrush"),
            MessageDialogKind.Warning => ("\uE7BA", "WarningSoftBrush", "WarningBrush"),
            MessageDialogKind.ConfirmCritical => ("\uE9CE", "WarningSoftBrush", "WarningBrush"),
            _ => ("\uE946", "InfoSoftBrush", "InfoBrush")
        };

        IconGlyph.Text = icon;
        // Resource references rather than fixed brushes let the icon follow theme changes at run
        // time.
        IconBadge.SetResourceReference(Border.BackgroundProperty, background);
        IconGlyph.SetResourceReference(TextBlock.ForegroundProperty, foreground);

        if (kind == MessageDialogKind.ConfirmCritical)
        {
            DismissButton.Content = LocalizedText.Get("WpfCancel");
            DismissButton.Visibility = Visibility.Visible;
            DismissButton.IsDefault = true;
            AcceptButton.Content = LocalizedText.Get("WpfConfirm");
            AcceptButton.SetResourceReference(StyleProperty, "DangerButton");
            // Destructive actions default to the cancel button so a stray Enter never fires them.
            Loaded += (_, _) => DismissButton.Focus();
            return;
        }

        // For non-confirmation kinds the single OK button is both default and cancel, so Enter and
        // Escape each accept and the helpers return true.
        AcceptButton.Content = LocalizedText.Get("WpfOk");
        AcceptButton.IsDefault = true;
        AcceptButton.IsCancel = true;
        Loaded += (_, _) => AcceptButton.Focus();
    }

    private void OnAccept(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void OnDismiss(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    // Ctrl+C copies the title and message so the exact text is available for support.
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.C || Keyboard.Modifiers != ModifierKeys.Control)
            return;

        try
        {
            // Title and message go onto the clipboard as two lines, and Handled is set only when
            // the copy succeeds.
            Clipboard.SetText(Title + Environment.NewLine + _message);
            e.Handled = true;
        }
        catch (ExternalException)
        {
            // Clipboard busy; the window simply stays open.
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrideVia.Forms
{
    /// <summary>
    /// A modal choice between a few buttons, as ReplenishOriginSelector offers: each button closes it with its
    /// value, Cancel (when offered) with 0.
    /// </summary>
    public class ChoiceSelector : Form
    {
        private int selection;

        public ChoiceSelector(string title, bool canCancel, params (int value, string text, bool enabled)[] choices)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            var top = 12;
            foreach (var (value, text, enabled) in choices)
            {
                AddButton(text, value, enabled, top);
                top += 58;
            }
            if (canCancel)
            {
                AddButton("Cancelar", 0, true, top);
                top += 58;
            }
            ClientSize = new Size(284, top);
        }

        private void AddButton(string text, int value, bool enabled, int top)
        {
            var button = new Button { Text = text, Enabled = enabled, Name = "bt" + value, Bounds = new Rectangle(12, top, 260, 48) };
            button.Click += (sender, e) => { selection = value; DialogResult = DialogResult.OK; };
            Controls.Add(button);
        }

        public int Select(Form parent)
        {
            ShowDialog(parent);
            return selection;
        }
    }

    /// <summary>The unit to unlock or lock: 1 the bills (not on an RBW-50), 2 the coins (an RCW-50 is not locked).</summary>
    public static class LockDeviceSelector
    {
        public static int SelectUnlockDevice(Form parent, IAppState config) =>
            new ChoiceSelector("Selecionar dispositivo", true,
                (1, $"Notas ({config.RBWModel})", config.RBWModel != "RBW-50"),
                (2, $"Moedas ({config.RCWModel})", true)).Select(parent);

        public static int SelectLockDevice(Form parent, IAppState config) =>
            new ChoiceSelector("Selecionar dispositivo", true,
                (1, $"Notas ({config.RBWModel})", config.RBWModel != "RBW-50"),
                (2, $"Moedas ({config.RCWModel})", config.RCWModel != "RCW-50")).Select(parent);
    }

    /// <summary>How an exchange pays back: 1 automatic (the machine picks the change), 2 custom (the operator picks).</summary>
    public static class ExchangeModeSelector
    {
        public static int SelectMode(Form parent) =>
            new ChoiceSelector("Modo de troco", false, (1, "Automático", true), (2, "Personalizado", true)).Select(parent);
    }

    /// <summary>Asks for an amount; returns 0 when cancelled. A max of 0 sets no limit.</summary>
    public static class NumberPicker
    {
        public static decimal PickDecimal(Form parent, string title, string caption, decimal value, decimal max)
        {
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ControlBox = false, ShowInTaskbar = false, TopMost = true, ClientSize = new Size(284, 130) })
            {
                var amount = new NumericUpDown { Name = "nudAmount", DecimalPlaces = 2, Maximum = max > 0 ? max : 1000000, Bounds = new Rectangle(12, 40, 260, 30) };
                amount.Value = Math.Min(value, amount.Maximum);
                var ok = new Button { Name = "btOK", Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(12, 80, 125, 40) };
                var cancel = new Button { Name = "btCancel", Text = "Cancelar", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(147, 80, 125, 40) };
                form.Controls.AddRange(new Control[] { new Label { Text = caption, Bounds = new Rectangle(12, 12, 260, 24) }, amount, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog(parent) == DialogResult.OK ? amount.Value : 0;
            }
        }
    }

    /// <summary>The full-screen background the program shows behind the form it runs (show_background).</summary>
    public class LauncherForm : Form
    {
        public LauncherForm(Form form)
        {
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            BackColor = Color.Black;
            ShowInTaskbar = false;
            Shown += (sender, e) =>
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ShowDialog(this);
                Close();
            };
        }
    }
}

/*
 * Drives the cash-recycler back office through its own forms against a Device listening on a local
 * port. Each test seeds a new device with ten pieces of every value, points the shared App.Default
 * settings at it, builds the program's services and runs MainForm on its own STA thread. The test
 * thread finds forms in Application.OpenForms, clicks buttons through the UI thread, and waits on
 * the device's State and per-store counts, all in cents. Dispose aborts the client and closes
 * forms front to back until the UI thread ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using PrideVia;
using PrideVia.Forms;
using PrideVia.Properties;
using PrideVia.Solneren;
using SolnerenDevice;
using Xunit;

namespace Tests.Net48.PrideVia
{
    /// <summary>
    /// The cash-recycler back office (013) as its program joins it (Program.GetHostBuilder, past the licence check that
    /// stays in force), run on a Windows Forms thread under Mono and Xvfb against the recycler stand-in.
    /// </summary>
    public class BackofficeTests : IDisposable
    {
        private readonly Device _device = new Device(0, "backoffice_user", "secret");
        private readonly IServiceProvider _services;
        private readonly MainForm _main;
        private readonly Thread _ui;

        public BackofficeTests()
        {
            // Ten pieces of every value, so each test's expected counts start from 10.
            foreach (var value in Device.Values) _device.Recycle[value] = 10;
            App.Default.host = "127.0.0.1:" + _device.Port;
            App.Default.protocol = "http";
            App.Default.username = "backoffice_user";
            App.Default.password = "secret";
            App.Default.inv_type = 1;
            // Settings are written before the host is built and again for every test, since
            // App.Default is shared and some tests change the host or keep values.
            _services = Program.GetHostBuilder().Build().Services;
            MainForm main = null;
            var started = new ManualResetEventSlim();
            // MainForm is resolved on the thread that runs its message loop, so its handle belongs
            // to that thread and Invoke from the test thread reaches it.
            _ui = new Thread(() =>
            {
                main = _services.GetRequiredService<MainForm>();
                main.Shown += (sender, e) => started.Set();
                Application.Run(main);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            Assert.True(started.Wait(30000));
            _main = main;
            // Xvfb has no window manager to activate the window as a user's click would (MainForm follows the machine
            // only while it is active): the test raises what activation raises.
            OnUi(() => typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { EventArgs.Empty }));
            // The buttons show the dispensable inventory once the client has logged in and polled.
            WaitFor(() => Text("btDenom2000") == "10");
        }

        public void Dispose()
        {
            _services.GetRequiredService<SolnerenClient>().Abort();
            // The forms save the settings: the thread ends before the next test (or the run) does. The front form is
            // closed first, so that a dialog's loop ends before its owner's.
            for (var i = 0; i < 50 && !_ui.Join(200); i++)
            {
                try { OnUi(() => Application.OpenForms.Cast<Form>().LastOrDefault()?.Close()); } catch (Exception) { }
            }
            _device.Dispose();
        }

        /// <summary>
        /// Invoke blocks until the UI thread has run the delegate and hands back its result.
        /// </summary>
        private T OnUi<T>(Func<T> action) => (T)_main.Invoke(action);
        private void OnUi(Action action) => _main.Invoke(action);

        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name gives a null FieldInfo and the call
        /// throws.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Searches child controls recursively; Single throws unless exactly one control has that
        /// name.
        /// </summary>
        private string Text(string control) => OnUi(() => _main.Controls.Find(control, true).Single().Text);

        /// <summary>Waits for the front-most open form that matches.</summary>
        private Form Front(Func<Form, bool> match)
        {
            Form form = null;
            // OpenForms lists forms in the order they opened, so the last match is the front-most;
            // WaitFor polls every 100 ms for up to 30 seconds.
            WaitFor(() => (form = OnUi(() => Application.OpenForms.Cast<Form>().LastOrDefault(match))) != null);
            return form;
        }

        /// <summary>Clicks a button on the front form, asynchronously: the click may open a modal dialog.</summary>
        private void Click(string form, string button)
        {
            // The form is matched by type name or by caption, the way the choice dialogs are
            // found.
            Form target = Front(f => f.GetType().Name == form || f.Text == form);
            WaitFor(() => OnUi(() => target.Controls.Find(button, true).FirstOrDefault()?.Enabled == true));
            // BeginInvoke returns at once, so a click that opens a modal dialog does not block the
            // test thread.
            _main.BeginInvoke(new Action(() => ((Button)target.Controls.Find(button, true).Single()).PerformClick()));
        }

        private Form Picker() => Front(f => f.Controls.ContainsKey("nudAmount"));

        private void Pick(decimal amount)
        {
            Form picker = Picker();
            OnUi(() => ((NumericUpDown)picker.Controls["nudAmount"]).Value = amount);
            // The OK button is found through the picker's caption, so the front form with that
            // caption must be the picker.
            Click(picker.Text, "btOK");
        }

        private bool Closed(string form) => OnUi(() => Application.OpenForms.Cast<Form>().All(f => f.GetType().Name != form));

        [Fact]
        public void ASaleTakesTheCustomersCashAndPaysTheChange()
        {
            Click("MainForm", "btDepositar");
            Pick(12.50m);
            WaitFor(() => _device.State == "3");
            _device.Insert(2000, 1);
            WaitFor(() => Closed("DepositForm"));
            // The 2000 inserted is 20.00, so its recycle count goes from 10 to 11.
            Assert.Equal(11, _device.Recycle[2000]);
            // 7.50 back: a 5, a 2 and a 0.50.
            Assert.Equal(new[] { 9, 9, 9 }, new[] { _device.Recycle[500], _device.Recycle[200], _device.Recycle[50] });
        }

        [Fact]
        public void ACancelledSaleKeepsNothing()
        {
            Click("MainForm", "btDepositar");
            Pick(10m);
            WaitFor(() => _device.State == "3");
            _device.Insert(500, 1);
            Click("DepositForm", "btCancel");
            WaitFor(() => _device.State == "1");
            // The inserted 500 is not kept: its count is still the seeded 10 once the device is
            // back in State 1.
            Assert.Equal(10, _device.Recycle[500]);
        }

        [Fact]
        public void ADispenseIsPaidOutAndLimitedToWhatIsDispensable()
        {
            Click("MainForm", "btSaida");
            Pick(30m);
            // 30.00 is paid out as one 2000 and one 1000, each count going from 10 to 9.
            WaitFor(() => _device.Recycle[2000] == 9 && _device.Recycle[1000] == 9);
            WaitFor(() => Closed("DispenseForm"));
            // One denomination's button asks for at most what that denomination holds.
            Click("MainForm", "btDenom50000");
            Form picker = Picker();
            // Ten pieces of 50000 cents are 500.00 each, so the picker's maximum is 10 × 500 =
            // 5000.
            Assert.Equal(5000m, OnUi(() => ((NumericUpDown)picker.Controls["nudAmount"]).Maximum));
        }

        [Fact]
        public void AnExchangePaysTheDepositBackInTheChosenDenominations()
        {
            Click("MainForm", "btExchange");
            WaitFor(() => _device.State == "3");
            _device.Insert(5000, 1);
            Click("CashInForm", "btEndReplenishment");
            Click("Modo de troco", "bt2");
            Click("ExchangeForm", "btDenom2000");
            Click("ExchangeForm", "btAuto");
            Click("ExchangeForm", "btAccept");
            WaitFor(() => Closed("ExchangeForm"));
            Assert.Equal(11, _device.Recycle[5000]);
            // The 50.00 deposited comes back as two 2000 and one 1000: 40.00 + 10.00.
            Assert.Equal(new[] { 8, 9 }, new[] { _device.Recycle[2000], _device.Recycle[1000] });
        }

        [Fact]
        public void AReplenishmentFromTheEntranceAddsWhatWasPutIn()
        {
            Click("MainForm", "btEntrada");
            Click("ReplenishOriginSelector", "btEntrance");
            WaitFor(() => _device.State == "16");
            // Twenty pieces of 100 on top of the seeded ten give 30.
            _device.Insert(100, 20);
            Click("ReplenishmentForm", "btEndReplenishment");
            WaitFor(() => _device.Recycle[100] == 30);
        }

        [Fact]
        public void AReplenishmentFromTheBillsCassetteMovesItsNotesBack()
        {
            _device.Cassette[2000] = 5;
            Click("MainForm", "btEntrada");
            Click("ReplenishOriginSelector", "btBillsCassette");
            WaitFor(() => _device.State == "17");
            Click("ReplenishmentForm", "btEndReplenishment");
            WaitFor(() => _device.Recycle[2000] == 15);
            // All five 2000 pieces in the cassette move to recycle: 10 + 5 = 15.
            Assert.Equal(0, _device.Cassette[2000]);
        }

        [Fact]
        public void ACollectKeepsTheSavedPiecesAndTheHandOverEmptiesTheCassette()
        {
            foreach (var value in Device.Values) App.Default["keep_" + value] = 0;
            // Every keep value is zeroed first, then four 2000 pieces are kept; App.Default is
            // shared, so these values remain for later tests.
            App.Default.keep_2000 = 4;
            App.Default.collect_destination = 1;
            Click("MainForm", "btCollect");
            Click("CollectForm", "btCollect");
            WaitFor(() => Closed("CollectForm"));
            Assert.Equal(new[] { 4, 0 }, new[] { _device.Recycle[2000], _device.Recycle[200] });
            // Of ten 2000 pieces, four stay and six go to Cassette; all ten 200 pieces go to Coft.
            Assert.Equal(new[] { 6, 10 }, new[] { _device.Cassette[2000], _device.Coft[200] });
            Click("MainForm", "btUnlockUnit");
            Click("Selecionar dispositivo", "bt1");
            WaitFor(() => _device.Unlocked.Contains(1));
            Click("MainForm", "btLockUnit");
            Click("Selecionar dispositivo", "bt1");
            WaitFor(() => _device.Cassette[2000] == 0);
            // Locking unit 1 after unlocking it empties Cassette only; Coft keeps its ten.
            Assert.Equal(10, _device.Coft[200]);
        }

        [Fact]
        public void TheControllerIsShutDownAndRestartedAndTheSettingsSaved()
        {
            Click("MainForm", "btShutdownFCC");
            WaitFor(() => _device.State == "0");
            Click("MainForm", "btRestartFCC");
            WaitFor(() => _device.State == "1");
            Click("MainForm", "btSettings");
            Form settings = Front(f => f.GetType().Name == "SettingsForm");
            OnUi(() => settings.Controls["tbHost"].Text = "127.0.0.1:1");
            Click("SettingsForm", "btOK");
            WaitFor(() => OnUi(() => Field<StatusStrip>(_main, "statusStrip1").Items["lbHost"].Text) == "127.0.0.1:1 (http)");
            // The host entered in SettingsForm is saved to App.Default; the next test's
            // constructor writes its own host back.
            Assert.Equal("127.0.0.1:1", App.Default.host);
        }

        [Fact]
        public void TheCollectArgumentCollectsWithoutTheOperator()
        {
            foreach (var value in Device.Values) App.Default["keep_" + value] = 0;
            App.Default.collect_destination = 3;
            var collect = _services.GetRequiredService<CollectForm>();
            collect.AutoCollect = true;
            // As Program runs it: the form itself, not a dialog.
            OnUi(() => collect.Show());
            // AutoCollect closes and disposes the form by itself; with every keep at zero and
            // destination 3, every store ends at zero.
            WaitFor(() => collect.IsDisposed);
            Assert.Equal(0, Device.Values.Sum(value => _device.Recycle[value] + _device.Cassette[value] + _device.Coft[value]));
        }
    }

    public class LicenceTests
    {
        [Fact]
        public void TheProgramRefusesToStartWithoutAValidKeyFile()
        {
            // The key file is looked for in the application's base directory under the name the
            // manager defines.
            var key = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, global::PrideVia.License.LicenseManager.KeyFileName);
            Assert.False(global::PrideVia.License.LicenseManager.ValidateKeyFile());
            File.WriteAllLines(key, new[] { Environment.MachineName, Convert.ToBase64String(new byte[256]) });
            try
            {
                // A file with this machine's name and a 256-byte Base64 line is still refused; the
                // finally deletes it so no key file is left behind.
                Assert.False(global::PrideVia.License.LicenseManager.ValidateKeyFile());
            }
            finally
            {
                File.Delete(key);
            }
        }
    }
}

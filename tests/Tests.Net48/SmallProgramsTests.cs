/*
 * Tests two small programs inside the test process. The SmartDigitLib settings dialog is driven
 * through its private controls, and PrinterStatus's entry point is called by reflection with its
 * console output captured.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SmartDigitLib;
using Xunit;

// Mono's Windows Forms share one X display between the threads that show forms (SmartDigitLib's dialogs, the back
// office's UI thread): the test classes of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Net48
{
    public class SmartDigitLibTests
    {
        /// <summary>
        /// A fresh settings object per test, so one test's edits cannot leak into another.
        /// </summary>
        private static SmartDigitSettings Settings() => new SmartDigitSettings
        {
            Url = "http://127.0.0.1:8080", Company = "1", Store = "2",
            Auth = new Auth { Username = "user", Password = "pass" },
        };

        /// <summary>
        /// Reads a private control of FrmSettings by its field name. If the field is renamed,
        /// GetField returns null and the test fails with a NullReferenceException.
        /// </summary>
        private static T Field<T>(Form form, string name) =>
            (T)typeof(FrmSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void OkWritesTheEditedValuesBack()
        {
            var settings = Settings();
            using (var form = new FrmSettings(settings, "pt-PT"))
            {
                // The form is shown so its controls exist as they would on screen; the URL box
                // already holds the value from the settings.
                form.Show();
                Assert.Equal("http://127.0.0.1:8080", Field<TextBox>(form, "URL").Text);
                Assert.Equal("Configurações", form.Text);
                Field<TextBox>(form, "URL").Text = "http://127.0.0.1:9090";
                Field<TextBox>(form, "username").Text = "other";
                Field<TextBox>(form, "store").Text = "7";
                // OK must write the edited boxes into the same settings object, which is checked
                // after the form is disposed.
                Field<Button>(form, "btOK").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal("http://127.0.0.1:9090", settings.Url);
            Assert.Equal("other", settings.Auth.Username);
            Assert.Equal("7", settings.Store);
        }

        [Fact]
        public void CancelLeavesTheSettings()
        {
            var settings = Settings();
            using (var form = new FrmSettings(settings, "pt-PT"))
            {
                form.Show();
                Field<TextBox>(form, "URL").Text = "changed";
                // Cancel must leave the passed object untouched even though a box was edited.
                Field<Button>(form, "btCancel").PerformClick();
            }
            Assert.Equal("http://127.0.0.1:8080", settings.Url);
        }
    }

    public class PrinterStatusTests
    {
        [Fact]
        public void WithoutArgumentsPrintsUsage()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            // Console.Out is swapped for the call and restored in finally, so the test run's
            // console is back even if the call throws.
            Console.SetOut(output);
            try
            {
                Type program = Type.GetType("PrinterStatus.Program, PrinterStatus");
                // Main is private and static and takes its argument array as a single object; an
                // empty array means no arguments.
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            finally { Console.SetOut(previous); }
            Assert.Equal("Usage: PrinterStatus.exe <printer name>", output.ToString().Trim());
        }
    }
}

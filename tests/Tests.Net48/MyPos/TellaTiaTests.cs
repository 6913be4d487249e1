/*
 * Runs the card-payment program as a separate Mono process, once per operation, and checks both
 * the JSON it writes and what the payment host recorded. Each test gets its own host on a free
 * loopback port. Run writes config.json beside the tests, passes the host URL and the locale to
 * the child through its environment, waits for it to exit, and parses mpos_response.json.
 * Operations in one test share the host, so a refund can find the payment made before it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Net48.MyPos
{
    /// <summary>
    /// The card-payment program (029) run as a user runs it, from its folder under Mono (and the test run's X display),
    /// over the SDK and its engine stand-in, against the PED and payment-host stand-ins.
    /// </summary>
    public class TellaTiaTests : IDisposable
    {
        private readonly MposHost.PaymentHost _host;
        private readonly string _url;
        /// <summary>
        /// Locale passed to the program as LANG; a test that needs another one sets it before its
        /// first Run. The default, pt_PT, writes a decimal comma.
        /// </summary>
        private string _lang = "pt_PT.UTF-8";

        public TellaTiaTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once, so only
            // the port number is kept for the host's URL.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/pos/";
            socket.Stop();
            _host = new MposHost.PaymentHost(_url, 0, 100000);
        }

        public void Dispose() => _host.Dispose();

        private JObject Run(string deviceName, params string[] operation)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(folder, "config.json"), new JObject
            {
                ["credentials"] = new JObject { ["MerchantId"] = 1001, ["TerminalId"] = 77, ["MerchantAuthId"] = "auth", ["MerchantAuthKey"] = "key" },
                ["device"] = new JObject { ["DeviceName"] = deviceName, ["Id"] = "1", ["Brand"] = "MIURA", ["Alias"] = "Balcao", ["Address"] = "127.0.0.1", ["Port"] = _host.PedPort, ["ConnectionType"] = 0 },
                ["demoMode"] = true,
                ["monitor"] = 0,
            }.ToString());
            // The arguments are the config file name followed by the operation and its values,
            // joined by spaces, for example "config.json payment 12.50".
            var start = new ProcessStartInfo("mono", "TellaTia.exe config.json " + string.Join(" ", operation)) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["MPOS_HOST_URL"] = _url;
            start.EnvironmentVariables["LANG"] = _lang;
            using (var program = Process.Start(start))
            {
                program.StandardOutput.ReadToEnd();
                program.StandardError.ReadToEnd();
                // Fails the test if the program has not exited within 60 seconds.
                Assert.True(program.WaitForExit(60000));
            }
            // The result comes from the file the program writes in its working folder, not from
            // its console output.
            return JObject.Parse(File.ReadAllText(Path.Combine(folder, "mpos_response.json")));
        }

        [Fact]
        public void APaymentIsRefundedAndThePeriodReconciled()
        {
            var paid = Run("MIURA M010", "payment", "12.50");
            Assert.Equal(1, (int)paid["StatusCode"]);
            string id = (string)paid["PaymentResult"]["financial"]["recipientTx"]["id"];
            Assert.Equal(12.5m, _host.Payments.Single(p => p.Id == id).Amount);
            // The amount as the payment takes it, with a dot.
            Assert.Equal(1, (int)Run("MIURA M010", "refund", "5.00", "X", "2026-12-13", id)["StatusCode"]);
            // Only 7.50 is left of the payment.
            Assert.Equal("RECUSADO", (string)Run("MIURA M010", "refund", "10,00", "X", "2026-12-13", id)["StatusMessage"]);
            // Reconciliation lists only the accepted payment and the 5.00 refund; the refused
            // 10,00 refund adds no item.
            var totals = Run("MIURA M010", "reconciliation")["PaymentResult"]["reconciliation"]["items"];
            Assert.Equal(new[] { 12.5, 5.0 }, totals.Select(item => (double)item["cumulativeAmount"]));
        }

        [Fact]
        public void AnAmountIsReadTheSameOnAMachineThatWritesADecimalDot()
        {
            // A locale with a decimal dot, so "12.50" must still reach the host as 12.5.
            _lang = "en_US.UTF-8";
            string id = (string)Run("MIURA M010", "payment", "12.50")["PaymentResult"]["financial"]["recipientTx"]["id"];
            Assert.Equal(12.5m, _host.Payments.Single(p => p.Id == id).Amount);
        }

        [Fact]
        public void APaymentWithoutAKnownPedFindsNoDevice()
        {
            // A device name the program does not take for a PED ends the run before any payment
            // reaches the host.
            Assert.Equal("DISPOSITIVO DESCONHECIDO", (string)Run("PRINTER 1", "payment", "3.00")["StatusMessage"]);
            Assert.Empty(_host.Payments);
        }
    }
}

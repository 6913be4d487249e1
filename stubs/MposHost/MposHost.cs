// Stand-ins for what the mPOS payment engine talks to (neither can be had here), on loopback:
// - a PED (card terminal) on TCP: to "READ <cents>" it answers "CARD <masked PAN> <entry mode>", as a card is
//   presented; its name, given to the SDK in the device settings, must contain MIURA, VERIFONE or SPIRE;
// - the payment host over HTTP (<prefix>transactions, <prefix>reconciliation): it approves a purchase with a card up to
//   its limit and keeps it; a refund must name an approved payment (its host id) and return at most what is left of
//   it; a reconciliation totals the approved payments and refunds since the last one and closes that period.
// Start: mono MposHost.exe --host http://127.0.0.1:5700/pos/ --ped-port 5701 [--limit-cents 100000]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MposHost
{
    public class PaymentHost : IDisposable
    {
        public class Payment
        {
            public string Id, Type;
            public decimal Amount, Refunded;
            public bool Reconciled;
        }

        private readonly HttpListener _http = new HttpListener();
        private readonly TcpListener _ped;
        private readonly decimal _limit;
        private int _next = 100000;

        public List<Payment> Payments { get; } = new List<Payment>();
        public int PedPort => ((IPEndPoint)_ped.LocalEndpoint).Port;

        public PaymentHost(string prefix, int pedPort, int limitCents)
        {
            _limit = limitCents / 100m;
            _http.Prefixes.Add(prefix);
            _http.Start();
            _ped = new TcpListener(IPAddress.Loopback, pedPort);
            _ped.Start();
            Task.Run(ServeHost);
            Task.Run(ServePed);
        }

        public void Dispose()
        {
            _http.Stop();
            _ped.Stop();
        }

        private async Task ServePed()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _ped.AcceptTcpClientAsync(); } catch { return; }
                var _ = Task.Run(() =>
                {
                    using (client)
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    {
                        var stream = client.GetStream();
                        string line;
                        try
                        {
                            while ((line = reader.ReadLine()) != null)
                            {
                                string answer = line.StartsWith("READ ") ? "CARD 476173******0010 CHIP\n" : "ERROR\n";
                                var bytes = Encoding.ASCII.GetBytes(answer);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (IOException) { }
                    }
                });
            }
        }

        private async Task ServeHost()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _http.GetContextAsync(); } catch { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string answer;
                lock (Payments)
                    answer = context.Request.Url.AbsolutePath.EndsWith("reconciliation") ? Reconcile() : Transaction(JObject.Parse(body));
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Answer(bool approved, string id) =>
            new JObject { ["approved"] = approved, ["id"] = id, ["dateTime"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") }.ToString();

        private string Transaction(JObject request)
        {
            decimal amount = (decimal)request["amount"];
            string type = (string)request["type"];
            if (type == "PT_REFUND" || type == "4")
            {
                var paid = Payments.FirstOrDefault(p => p.Id == (string)request["original"] && p.Type == "PURCHASE");
                if (paid == null || amount <= 0 || paid.Amount - paid.Refunded < amount) return Answer(false, null);
                paid.Refunded += amount;
                return Keep("REFUND", amount);
            }
            if (amount <= 0 || amount > _limit || string.IsNullOrEmpty((string)request["card"])) return Answer(false, null);
            return Keep("PURCHASE", amount);
        }

        private string Keep(string type, decimal amount)
        {
            var payment = new Payment { Id = (++_next).ToString(), Type = type, Amount = amount };
            Payments.Add(payment);
            return Answer(true, payment.Id);
        }

        private string Reconcile()
        {
            var open = Payments.Where(p => !p.Reconciled).ToList();
            open.ForEach(p => p.Reconciled = true);
            // The purchases are the debits (2), the refunds the credits (0).
            var items = new JArray(new[] { ("PURCHASE", 2), ("REFUND", 0) }.Select(total => new JObject
            {
                ["type"] = total.Item2,
                ["descriptionShort"] = total.Item1,
                ["description"] = total.Item1 == "PURCHASE" ? "COMPRAS" : "DEVOLUCOES",
                ["currency"] = "EUR",
                ["totalNumber"] = open.Count(p => p.Type == total.Item1),
                ["cumulativeAmount"] = open.Where(p => p.Type == total.Item1).Sum(p => p.Amount),
                ["numberDeferredDays"] = "0",
                ["paymentModality"] = "CARD",
            }));
            var answer = JObject.Parse(Answer(true, "R" + (++_next)));
            answer["items"] = items;
            return answer.ToString();
        }

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
            using (var host = new PaymentHost(Arg("--host", "http://127.0.0.1:5700/pos/"), int.Parse(Arg("--ped-port", "5701")), int.Parse(Arg("--limit-cents", "100000"))))
            {
                Console.WriteLine($"Payment host on {Arg("--host", "http://127.0.0.1:5700/pos/")}, PED on 127.0.0.1:{host.PedPort}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

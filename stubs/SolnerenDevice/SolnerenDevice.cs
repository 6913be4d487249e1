// Stand-in for the note and coin recycler (the real machine can't be had): a SOAP endpoint on loopback at
// http://127.0.0.1:<port>/bruebox that answers the operations PrideVia's client sends, from a machine of its own:
// - recycling units per euro denomination (notes on device 1, coins on device 2), the notes cassette (unit 4056) and
//   the COFT (unit 4084) that collects fill;
// - sessions for the one user it knows (LoginUser/LogoutUser), the FCC state and the units' lock state;
// - a sale (Change with a positive amount) waits for the customer's cash, then keeps it and pays the change back; a
//   negative amount, a cashout or a collect moves pieces out of the recycling units; a cash-in or a replenishment from
//   the entrance takes what is inserted, and from the cassettes moves the collected notes and coins back.
// Cash is put in with Insert (or POST /sim/insert?fv=<cents>&piece=<n>), as a customer would.
// Start: mono SolnerenDevice.exe --port 8090 [--user backoffice_user --password secret] [--rbw RBW-200 --rcw RCW-200]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SolnerenDevice
{
    public class Device : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://www.solneren.co.jp/bruebox.xsd";
        public static readonly int[] Values = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000 };
        public const string CassetteUnit = "4056", CoftUnit = "4084";

        private readonly HttpListener _http = new HttpListener();
        private readonly object _lock = new object();
        private readonly string _user, _password;
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly Dictionary<int, int> _inserted = new Dictionary<int, int>();
        private TaskCompletionSource<bool> _waiting;
        private int _nextSession = 1;

        public Dictionary<int, int> Recycle { get; } = Values.ToDictionary(v => v, v => 0);
        public Dictionary<int, int> Cassette { get; } = Values.ToDictionary(v => v, v => 0);
        public Dictionary<int, int> Coft { get; } = Values.ToDictionary(v => v, v => 0);
        public HashSet<int> Unlocked { get; } = new HashSet<int>();
        public string State { get; private set; } = "1";
        public string RbwModel { get; set; } = "RBW-200";
        public string RcwModel { get; set; } = "RCW-200";
        public int Port { get; }

        public Device(int port, string user, string password)
        {
            _user = user;
            _password = password;
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _http.Prefixes.Add($"http://127.0.0.1:{port}/");
            _http.Start();
            Task.Run(Serve);
        }

        public void Dispose() => _http.Close();

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback) { var i = Array.IndexOf(args, name); return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback; }
            var device = new Device(int.Parse(Arg("--port", "8090")), Arg("--user", "backoffice_user"), Arg("--password", "secret"))
            {
                RbwModel = Arg("--rbw", "RBW-200"),
                RcwModel = Arg("--rcw", "RCW-200"),
            };
            foreach (var value in Values) device.Recycle[value] = int.Parse(Arg("--fill", "10"));
            Console.WriteLine($"http://127.0.0.1:{device.Port}/bruebox");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>A customer puts cash in (during a sale, a cash-in or a replenishment from the entrance).</summary>
        public void Insert(int value, int pieces)
        {
            lock (_lock)
            {
                if (_waiting == null) return;
                _inserted[value] = (_inserted.TryGetValue(value, out var count) ? count : 0) + pieces;
                _waiting.TrySetResult(true);
                _waiting = new TaskCompletionSource<bool>();
            }
        }

        private async Task Serve()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try { context = await _http.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string reply;
            try
            {
                if (context.Request.Url.AbsolutePath == "/sim/insert")
                {
                    Insert(int.Parse(context.Request.QueryString["fv"]), int.Parse(context.Request.QueryString["piece"] ?? "1"));
                    reply = "";
                }
                else
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    var request = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
                    var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                    var answer = Answer(action, request);
                    reply = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)).ToString(SaveOptions.DisableFormatting);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                }
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                reply = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)))).ToString();
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.StatusCode = 500;
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Option(XElement request, string name = "Option") => (string)request.Element(Ns + name)?.Attribute("type") ?? "0";

        private XElement Answer(string action, XElement request)
        {
            var name = request.Name.LocalName.Replace("Request", "Response");
            string result;
            var content = new List<object>();
            if (action == "LoginUserOperation")
            {
                result = (string)request.Element(Ns + "User") == _user && (string)request.Element(Ns + "UserPwd") == _password ? "0" : "15";
                if (result == "0")
                    lock (_lock) { var id = (_nextSession++).ToString(); _sessions.Add(id); content.Add(new XElement(Ns + "SessionID", id)); }
            }
            else if (!_sessions.Contains((string)request.Element(Ns + "SessionID") ?? ""))
            {
                result = "21";
            }
            else
            {
                result = Operate(action, request, content);
            }
            return new XElement(Ns + name, new XAttribute("result", result), new XElement(Ns + "Id", (string)request.Element(Ns + "Id")),
                new XElement(Ns + "SeqNo", (string)request.Element(Ns + "SeqNo")), content);
        }

        private string Operate(string action, XElement request, List<object> content)
        {
            switch (action)
            {
                case "LogoutUserOperation":
                    lock (_lock) _sessions.Remove((string)request.Element(Ns + "SessionID"));
                    return "0";
                case "GetStatus":
                    lock (_lock)
                    {
                        var busy = State == "1" ? "1000" : "2000";
                        content.Add(new XElement(Ns + "Status", new XElement(Ns + "Code", State),
                            new XElement(Ns + "DevStatus", new XAttribute("devid", "1"), new XAttribute("st", busy)),
                            new XElement(Ns + "DevStatus", new XAttribute("devid", "2"), new XAttribute("st", busy))));
                        content.Add(Cash("1", _inserted));
                    }
                    return "0";
                case "RomVersionOperation":
                    content.Add(new XElement(Ns + "RomVersion", "1.0.0"));
                    content.Add(new XElement(Ns + "DevVersion", new XAttribute("devid", "1"), new XAttribute("model", RbwModel), "1.0"));
                    content.Add(new XElement(Ns + "DevVersion", new XAttribute("devid", "2"), new XAttribute("model", RcwModel), "1.0"));
                    return "0";
                case "InventoryOperation":
                    lock (_lock)
                    {
                        for (var devid = 1; devid <= 2; devid++)
                        {
                            var notes = devid == 1;
                            var units = Values.Where(v => (v >= 500) == notes)
                                .Select((v, i) => Unit((notes ? 4041 : 4071) + i, new Dictionary<int, int> { [v] = Recycle[v] }, "2")).ToList();
                            units.Add(notes ? Unit(4056, Cassette.Where(c => c.Key >= 500).ToDictionary(c => c.Key, c => c.Value), "1")
                                            : Unit(4084, Coft, "1"));
                            content.Add(new XElement(Ns + "CashUnits", new XAttribute("devid", devid), units));
                        }
                    }
                    return "0";
                case "ResetOperation":
                    lock (_lock) { Cancel(); State = "1"; }
                    return "0";
                case "PowerControlOperation":
                    lock (_lock) { Cancel(); State = Option(request) == "1" ? "1" : "0"; }
                    return "0";
                case "ChangeOperation":
                    return Change(int.Parse((string)request.Element(Ns + "Amount")), content);
                case "ChangeCancelOperation":
                case "CashinCancelOperation":
                case "ReplenishmentFromEntranceCancelOperation":
                    lock (_lock)
                    {
                        if (_waiting == null) return "5";
                        var returned = new Dictionary<int, int>(_inserted);
                        Cancel();
                        if (action != "ChangeCancelOperation") content.Add(Cash("2", returned));
                    }
                    return "0";
                case "StartCashinOperation":
                case "StartReplenishmentFromEntranceOperation":
                    lock (_lock)
                    {
                        if (_waiting != null) return "11";
                        _inserted.Clear();
                        _waiting = new TaskCompletionSource<bool>();
                        State = action == "StartCashinOperation" ? "3" : "16";
                    }
                    return "0";
                case "EndCashinOperation":
                case "EndReplenishmentFromEntranceOperation":
                    lock (_lock)
                    {
                        if (_waiting == null) return "5";
                        foreach (var piece in _inserted) Recycle[piece.Key] += piece.Value;
                        content.Add(Cash("1", _inserted));
                        Cancel();
                    }
                    return "0";
                case "StartReplenishmentFromCassetteOperation":
                    lock (_lock)
                    {
                        if (_waiting != null) return "11";
                        _inserted.Clear();
                        // 0 both cassettes, 1 the notes, 2 the coins.
                        var mode = Option(request);
                        foreach (var value in Values)
                        {
                            var from = value >= 500 ? Cassette : Coft;
                            if (mode == "0" || (mode == "1") == (value >= 500)) { _inserted[value] = from[value]; }
                        }
                        _waiting = new TaskCompletionSource<bool>();
                        State = "17";
                    }
                    return "0";
                case "EndReplenishmentFromCassetteOperation":
                    lock (_lock)
                    {
                        if (_waiting == null) return "5";
                        foreach (var piece in _inserted)
                        {
                            (piece.Key >= 500 ? Cassette : Coft)[piece.Key] -= piece.Value;
                            Recycle[piece.Key] += piece.Value;
                        }
                        content.Add(Cash("1", _inserted));
                        Cancel();
                    }
                    return "0";
                case "CashoutOperation":
                    lock (_lock)
                    {
                        var wanted = Pieces(request.Element(Ns + "Cash"));
                        if (wanted.Any(w => Recycle[w.Key] < w.Value)) return "6";
                        foreach (var w in wanted) Recycle[w.Key] -= w.Value;
                        content.Add(Cash("2", wanted));
                    }
                    return "0";
                case "CollectOperation":
                    return Collect(Option(request), Pieces(request.Element(Ns + "Cash")), content);
                case "UnLockUnitOperation":
                    lock (_lock) Unlocked.Add(int.Parse(Option(request)));
                    return "0";
                case "LockUnitOperation":
                    lock (_lock)
                    {
                        // A unit locked again after it was opened has been emptied: the cassette (1), the COFT (2).
                        var unit = int.Parse(Option(request));
                        if (Unlocked.Remove(unit) || (unit == 2 && State == "26"))
                        {
                            foreach (var value in Values) (unit == 1 ? Cassette : Coft)[value] = 0;
                            if (State == "26") State = "1";
                        }
                    }
                    return "0";
                default:
                    return "98";
            }
        }

        private string Change(int amount, List<object> content)
        {
            Task<bool> next;
            lock (_lock)
            {
                if (_waiting != null) return "11";
                _inserted.Clear();
                if (amount < 0)
                {
                    var paid = Plan(-amount);
                    if (paid == null) return "10";
                    foreach (var p in paid) Recycle[p.Key] -= p.Value;
                    content.Add(Cash("2", paid));
                    return "0";
                }
                _waiting = new TaskCompletionSource<bool>();
                State = "3";
                next = _waiting.Task;
            }
            while (true)
            {
                if (!next.Wait(TimeSpan.FromMinutes(5))) { lock (_lock) Cancel(); return "1"; }
                lock (_lock)
                {
                    if (_waiting == null)
                    {
                        // Cancelled: the customer's cash goes back.
                        content.Add(Cash("1", new Dictionary<int, int>()));
                        return "1";
                    }
                    var paidIn = _inserted.Sum(p => p.Key * p.Value);
                    if (paidIn >= amount)
                    {
                        foreach (var p in _inserted) Recycle[p.Key] += p.Value;
                        var change = Plan(paidIn - amount);
                        var inserted = new Dictionary<int, int>(_inserted);
                        if (change == null)
                        {
                            foreach (var p in inserted) Recycle[p.Key] -= p.Value;
                            content.Add(Cash("2", inserted));
                            Cancel();
                            return "10";
                        }
                        foreach (var p in change) Recycle[p.Key] -= p.Value;
                        content.Add(Cash("1", inserted));
                        content.Add(Cash("2", change));
                        Cancel();
                        return "0";
                    }
                    next = _waiting.Task;
                }
            }
        }

        private string Collect(string destination, Dictionary<int, int> wanted, List<object> content)
        {
            lock (_lock)
            {
                if (destination == "2")
                {
                    // The COFT is released: the machine waits for it to be taken out and the coin unit locked again.
                    State = "26";
                    content.Add(Cash("2", new Dictionary<int, int>()));
                    return "0";
                }
                if (wanted.Count == 0) wanted = Recycle.Where(r => r.Value > 0).ToDictionary(r => r.Key, r => r.Value);
                if (wanted.Any(w => Recycle[w.Key] < w.Value)) return "6";
                foreach (var w in wanted)
                {
                    Recycle[w.Key] -= w.Value;
                    if (destination == "1") (w.Key >= 500 ? Cassette : Coft)[w.Key] += w.Value;
                }
                content.Add(Cash("2", wanted));
            }
            return "0";
        }

        /// <summary>The pieces that pay the amount from the recycling units, largest first; null when they can't.</summary>
        private Dictionary<int, int> Plan(int cents)
        {
            var plan = new Dictionary<int, int>();
            foreach (var value in Values.Reverse())
            {
                var pieces = Math.Min(cents / value, Recycle[value]);
                if (pieces > 0) { plan[value] = pieces; cents -= pieces * value; }
            }
            return cents == 0 ? plan : null;
        }

        private void Cancel()
        {
            var waiting = _waiting;
            _waiting = null;
            _inserted.Clear();
            State = "1";
            waiting?.TrySetResult(false);
        }

        private static Dictionary<int, int> Pieces(XElement cash) =>
            (cash?.Elements(Ns + "Denomination") ?? Enumerable.Empty<XElement>())
                .GroupBy(d => int.Parse((string)d.Attribute("fv")))
                .ToDictionary(g => g.Key, g => g.Sum(d => int.Parse((string)d.Element(Ns + "Piece"))));

        private static XElement Denomination(int value, int pieces, string status) =>
            new XElement(Ns + "Denomination", new XAttribute("cc", "EUR"), new XAttribute("fv", value), new XAttribute("devid", value >= 500 ? 1 : 2),
                new XElement(Ns + "Piece", pieces), new XElement(Ns + "Status", status));

        private static XElement Cash(string type, Dictionary<int, int> pieces) =>
            new XElement(Ns + "Cash", new XAttribute("type", type), pieces.Where(p => p.Value > 0).Select(p => Denomination(p.Key, p.Value, "0")));

        private static XElement Unit(int unitno, Dictionary<int, int> pieces, string status) =>
            new XElement(Ns + "CashUnit", new XAttribute("unitno", unitno), pieces.Select(p => Denomination(p.Key, p.Value, status)));
    }
}

// Stand-in for the smart cash drawer and the two back ends its library talks to (none can be had here). The drawer
// speaks the library's frames (AFMSMTILL:...:AFMEND, one per line) over TCP, and over a serial pty through socat; it
// keeps a till of 15 euro denominations: a sale adds the cash and pays the change out, a refund pays out, a top-up adds
// a float of coins, a pick-up lifts the notes, a bulk deposit adds a note, a hard reset empties it; it answers the
// status, information, firmware, weights and STC queries from that state, and reports each transaction as a record
// (T:M:@) that the library acknowledges. A till configuration (UpdateTill) sets the store details, the till's name
// and number, its address, the cup and calibration weights and the compartments' names, each command acknowledged. The Dataminer back end is a TCP server that keeps the lines it receives; the
// QuadaNor back end is an HTTP server that keeps the transactions posted to it (or refuses them while a test sets
// RefusePosts).
// Start: dotnet AlraTorDrawer.dll --port 8086 [--pty ./COM5] [--dataminer-port 8087] [--urls http://127.0.0.1:5500]
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AlraTorDrawer;

public class Drawer : IDisposable
{
    private static readonly int[] Pence = [1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000];
    private static readonly string[] Names = ["1c", "2c", "5c", "10c", "20c", "50c", "1E", "2E", "5E", "10E", "20E", "50E", "100E", "200E", "500E"];
    private readonly int[] _counts = new int[15];
    private readonly TcpListener _listener;
    private readonly List<Process> _bridges = new();
    private int _discrepancy;
    private int _record;
    private bool _open;
    private string _clock = DateTime.Now.ToString("dd:MM:yyyy:HH:mm:ss");
    private int _tillNumber = 1;
    private string _tillName = "TILL 1";
    private int _language = 1;
    private string _ip = "127.0.0.1";
    private readonly int[] _cupWeights = Pence.Select((_, i) => 400 + i * 10).ToArray();
    private readonly int[] _calibrationWeights = Pence.Select((_, i) => 100 + i * 10).ToArray();
    private readonly string[] _names = (string[])Names.Clone();
    public string StoreDetails { get; private set; } = "";
    public IReadOnlyList<string> CompartmentNames => _names;

    public const string Mac = "001A2B3C4D5E";
    public const string Firmware = "ALR-2.4.1";
    public const string StcFile = "EURO15.STC";
    public ConcurrentQueue<string> Received { get; } = new();
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public int TillValue { get { lock (_counts) return _counts.Select((c, i) => c * Pence[i]).Sum(); } }

    public Drawer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
    }

    /// <summary>
    /// A serial line to the drawer: a pty at path, bridged by socat to this drawer's TCP port.
    /// </summary>
    public void AddSerialLine(string path)
    {
        int sessions = _sessions;
        var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={path} tcp:127.0.0.1:{Port}") { UseShellExecute = false })!;
        _bridges.Add(socat);
        // Ready once the pty exists and socat has reached the drawer.
        for (int i = 0; i < 50 && (!File.Exists(path) || _sessions == sessions); i++) Thread.Sleep(100);
    }

    public void Dispose()
    {
        foreach (var bridge in _bridges) { try { bridge.Kill(); } catch (InvalidOperationException) { } }
        _listener.Stop();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private int _sessions;

    private void Serve(TcpClient client)
    {
        Interlocked.Increment(ref _sessions);
        using var _ = client;
        var stream = client.GetStream();
        var buffer = new StringBuilder();
        var bytes = new byte[1024];
        try
        {
            int n;
            while ((n = stream.Read(bytes)) > 0)
            {
                buffer.Append(Encoding.Latin1.GetString(bytes, 0, n));
                string text = buffer.ToString();
                int end;
                while ((end = text.IndexOf("AFMEND", StringComparison.Ordinal)) >= 0)
                {
                    int start = text.LastIndexOf("AFMSMTILL", end, StringComparison.Ordinal);
                    string frame = start >= 0 ? text[start..(end + 6)] : "";
                    text = text[(end + 6)..];
                    if (frame.Length == 0) continue;
                    Received.Enqueue(frame);
                    foreach (var reply in Answer(frame))
                        stream.Write(Encoding.Latin1.GetBytes(reply + "\n"));
                }
                buffer.Clear().Append(text);
            }
        }
        catch (IOException) { }
    }

    private static string Frame(params object[] fields) => "AFMSMTILL:" + string.Join(":", fields) + ":AFMEND";

    private string Sta(int seconds = 0) => Frame("T", "M", "P", "STA", _open ? 1 : 0, 1, seconds, _open ? "OPEN" : "CLOSED");

    private string Dis() { lock (_counts) return Frame(["T", "M", "P", "DIS", .. Enumerable.Repeat((object)"0", 9), _discrepancy, TillValue, .. _counts.Cast<object>(), 0, 0, 0, 0, 0, 0, 0, 0]); }

    private string Til() { lock (_counts) return Frame(["T", "M", "P", "TIL", .. Enumerable.Repeat((object)"0", 8), TillValue, .. _counts.Cast<object>()]); }

    private string Inf(string kind = "A") => Frame(["T", kind, "P", "INF", .. _clock.Split(':'), _tillNumber, _tillName, Mac, _ip, "255.0.0.0", 1, Firmware, 1, _record, 2,
        .. _clock.Split(':'), 0, 15, 15, 8]);

    private string Tai() => Frame(["T", "A", "i", "1", "99", "0", "0", "0", "0", .. Enumerable.Range(0, 15).SelectMany(i => new object[] { _names[i], "0", Pence[i], "0" })]);

    private static string Weights(string tag, int[] weights) => Frame(["T", "M", tag, "1", .. weights.Cast<object>()]);

    // Fifteen weights of twelve digits each.
    private static void SetWeights(int[] weights, string digits)
    {
        for (int i = 0; i < weights.Length && digits.Length >= (i + 1) * 12; i++) weights[i] = int.Parse(digits.Substring(i * 12, 12));
    }

    // The STC file name stands at characters 78-97 of the answer.
    private static string Tah() => ("AFMSMTILL:T:A:H:1:" + new string('0', 60)).PadRight(78, '0') + StcFile.PadRight(20) + ":AFMEND";

    private IEnumerable<string> Answer(string frame)
    {
        string body = frame[10..^7];
        string[] f = body.Split(':');
        switch (body)
        {
            case var _ when body.StartsWith("T:M:P:GST"): return [Frame("T", "A", "P", "GST", 0), Sta()];
            case var _ when body.StartsWith("T:M:P:GTC"): return [Til()];
            case var _ when body.StartsWith("T:M:P:GIN"): return [Inf()];
            case var _ when body.StartsWith("T:M:P:GCW"): return [Weights("CUP", _cupWeights)];
            case var _ when body.StartsWith("T:M:P:GFW"): return [Weights("FWT", _calibrationWeights)];
            case var _ when body.StartsWith("T:M:i:1"): return [Tai()];
            case var _ when body.StartsWith("T:M:g:1"): return [Frame("T", "M", "g", 1, 2, _language)];
            case var _ when body.StartsWith("T:M:0:1"): return [Frame("T", "A", "0", "127.0.0.1", "255.0.0.0", "127.0.0.1")];
            case var _ when body.StartsWith("T:M:H:1"): return [Tah()];
            case var _ when body.StartsWith("T:M:1:2"): _clock = $"{f[3][1..3]}:{f[3][3..5]}:{f[3][5..9]}:{f[3][9..11]}:{f[3][11..13]}:{f[3][13..15]}"; return [];
            case var _ when body.StartsWith("T:M:>:2"): _tillNumber = int.Parse(f[3][1..7]); _tillName = f[3][7..].Trim(); return [Frame("T", "A", ">", "2"), Inf()];
            case var _ when body.StartsWith("T:M:H:2"): StoreDetails = f[3][1..]; return [Frame("T", "A", "H", "2")];
            case var _ when body.StartsWith("T:M:U:2991"): SetWeights(_cupWeights, f[3][4..]); return [Frame("T", "A", "U", "2991"), Weights("CUP", _cupWeights)];
            case var _ when body.StartsWith("T:M:U:2995"): SetWeights(_calibrationWeights, f[3][4..]); return [Frame("T", "A", "U", "2995"), Weights("FWT", _calibrationWeights)];
            case var _ when body.StartsWith("T:M:i:2:"): _names[int.Parse(f[4])] = f[6]; return [Frame("T", "A", "i", "2", f[4])];
            case var _ when body.StartsWith("T:M:0:2:"): _ip = f[4]; return [Frame("T", "A", "0", f[4], f[5], f[6])];
            case var _ when body.StartsWith("T:M:g:2:"): _language = int.Parse(f[6]); return [Frame("T", "M", "g", 1, 2, _language)];
            case var _ when body.StartsWith("T:M:2:"): _language = int.TryParse(f[3], out var l) ? l : _language; return [Frame("T", "M", "g", 1, 2, _language)];
            case var _ when body.StartsWith("T:M:S"): _open = true; return [Sta()];
            case var _ when body.StartsWith("T:M:P:EPO"): return Transaction(f[4], int.Parse(f[13]), int.Parse(f[19]));
            case var _ when body.StartsWith("T:M:P:GRZ"): lock (_counts) Array.Clear(_counts); return Close("RZ");
            case var _ when body.StartsWith("T:M:P:KEY:2"): Add(Pence[11], 1); return Close("BD");
            case var _ when body.StartsWith("T:M:P:KEY"): return Close("KY");
            case var _ when body.StartsWith("T:M:P:GOS") || body.StartsWith("T:M:P:GOE"): return [Dis()];
            case var _ when body.StartsWith("T:M:@"): return [];
            // The settings whose answers are not the plain acknowledgement below.
            case var _ when body.StartsWith("T:M:U:2993"): return [Frame("T", "A", "U", "2993")];
            case var _ when body.StartsWith("T:M:T:"): return [Frame("T", "A", "T", "2991")];
            case var _ when body.StartsWith("T:M:G:2"): return [Frame("T", "M", "G", f[3])];
            case var _ when body.StartsWith("T:M:f:"): return [Inf("M")];
            // The other settings of a till configuration are acknowledged.
            case var _ when f.Length > 3 && f[1] == "M" && f[3].StartsWith('2'): return [Frame("T", "A", f[2], "2")];
            default: return [];
        }
    }

    private IEnumerable<string> Transaction(string type, int cash, int change)
    {
        switch (type)
        {
            case "SA": Take(-cash); Take(change); break;                                   // a refund's cash is negative
            case "CH": for (int i = 0; i < 8; i++) Add(Pence[i], 10); break;              // the coin float
            case "CL": lock (_counts) for (int i = 8; i < 15; i++) _counts[i] = 0; break;  // notes lifted to the safe
            case "RZ": _discrepancy = 0; break;
            case "CA": return [Weights("FWT", _calibrationWeights), Weights("CUP", _cupWeights), .. Close(type)];
        }
        return Close(type, cash - change);
    }

    // The drawer closes, reports its till, and records the transaction.
    private IEnumerable<string> Close(string type, int value = 0)
    {
        _open = false;
        int record = Interlocked.Increment(ref _record);
        // The record's number stands at characters 55-60, where the library reads it to acknowledge the record.
        string head = $"AFMSMTILL:T:M:@:{type}:{_clock}:{value}:{TillValue}:";
        return [Sta(), Dis(), head.PadRight(55, '0') + record.ToString("000000") + ":AFMEND"];
    }

    private void Add(int pence, int count)
    {
        lock (_counts) _counts[Array.IndexOf(Pence, pence)] += count;
    }

    // Takes the amount out of the till (largest first), or puts it in when negative.
    private void Take(int amount)
    {
        lock (_counts)
            for (int i = 14; i >= 0; i--)
            {
                int n = amount >= 0 ? Math.Min(_counts[i], amount / Pence[i]) : -((-amount) / Pence[i]);
                _counts[i] -= n;
                amount -= n * Pence[i];
            }
    }
}

/// <summary>
/// The back ends the drawer library reports to: Dataminer (lines over TCP) and QuadaNor (HTTP, api-key header).
/// </summary>
public class BackEnds : IDisposable
{
    private readonly TcpListener _dataminer;
    public WebApplication QuadaNor { get; }
    public ConcurrentQueue<string> DataminerLines { get; } = new();
    public ConcurrentQueue<(string Path, string ApiKey, string Body)> QuadaNorPosts { get; } = new();
    public int DataminerPort => ((IPEndPoint)_dataminer.LocalEndpoint).Port;
    // While set, QuadaNor refuses each post (500) and counts it.
    public bool RefusePosts { get; set; }
    public int RefusedPosts;

    public BackEnds(int dataminerPort, string[] webArgs)
    {
        _dataminer = new TcpListener(IPAddress.Loopback, dataminerPort);
        _dataminer.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await _dataminer.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(async () =>
                {
                    using var reader = new StreamReader(client.GetStream(), Encoding.Latin1);
                    var buffer = new char[1024];
                    int n;
                    try { while ((n = await reader.ReadAsync(buffer)) > 0) DataminerLines.Enqueue(new string(buffer, 0, n)); }
                    catch (IOException) { }
                });
            }
        });
        QuadaNor = WebApplication.CreateBuilder(webArgs).Build();
        QuadaNor.MapPost("/api/{**path}", async (HttpRequest request, string path) =>
        {
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            if (string.IsNullOrEmpty(request.Headers["api-key"])) return Results.StatusCode(403);
            if (RefusePosts) { Interlocked.Increment(ref RefusedPosts); return Results.StatusCode(500); }
            QuadaNorPosts.Enqueue(("/api/" + path, request.Headers["api-key"].ToString(), body));
            return Results.Ok();
        });
        QuadaNor.MapGet("/api/till/status/{**rest}", () => Results.Ok());
    }

    public void Dispose()
    {
        _dataminer.Stop();
        // The drawer library keeps polling the till status, so its connection is cut rather than waited for.
        Task.Run(() => QuadaNor.StopAsync(new CancellationTokenSource(2000).Token)).GetAwaiter().GetResult();
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
        using var drawer = new Drawer(int.Parse(Arg("--port", "8086")));
        if (args.Contains("--pty")) drawer.AddSerialLine(Arg("--pty", "COM5"));
        using var backEnds = new BackEnds(int.Parse(Arg("--dataminer-port", "8087")), ["--urls", Arg("--urls", "http://127.0.0.1:5500")]);
        Console.WriteLine($"Drawer on 127.0.0.1:{drawer.Port}, Dataminer on {backEnds.DataminerPort}, QuadaNor on {Arg("--urls", "http://127.0.0.1:5500")}");
        backEnds.QuadaNor.Run();
    }
}

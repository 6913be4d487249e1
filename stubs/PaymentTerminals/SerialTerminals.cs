// The serial Verifone terminals (VX and P400) over the shared Terminal ledger: each listens on loopback TCP and socat
// links a pty to it at the path the driver opens (COM<n> in the host's working directory). A frame from the driver is
// "18" (VX) or DLE STX (P400), the command, DLE ETX and an LRC; the terminal answers ACK (NACK if the LRC is wrong),
// then its reply framed STX ... ETX (VX) or DLE STX ... DLE ETX (P400; a long reply in two parts). A command that the driver follows at once with
// another (a status it does not read) gets only its ACK.
// Start: PaymentTerminals.dll ... [--VerifoneVX /path/COM7] [--VerifoneP400 /path/COM8]
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PaymentTerminals;

public class SerialTerminal : IDisposable
{
    private const string DleStx = "\u0010\u0002", DleEtx = "\u0010\u0003";
    private readonly Terminal _terminal;
    private readonly bool _p400;
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Process _socat;
    private int _period = 1;

    public SerialTerminal(Terminal terminal, bool p400, string ptyPath)
    {
        _terminal = terminal;
        _p400 = p400;
        _listener.Start();
        _ = Task.Run(Serve);
        int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        File.Delete(ptyPath);
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ptyPath} tcp:127.0.0.1:{port}") { UseShellExecute = false })!;
        for (int i = 0; i < 50 && !File.Exists(ptyPath); i++) Thread.Sleep(100);
    }

    public void Dispose()
    {
        try { _socat.Kill(); } catch (InvalidOperationException) { }
        _listener.Stop();
    }

    private static byte Lrc(string s) => s.Aggregate((byte)0, (lrc, c) => (byte)(lrc ^ c));

    private async Task Serve()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
            using var _ = client;
            var stream = client.GetStream();
            var pending = "";
            var bytes = new byte[4096];
            try
            {
                int n;
                while ((n = await stream.ReadAsync(bytes)) > 0)
                {
                    pending += Encoding.Latin1.GetString(bytes, 0, n);
                    while (TakeFrame(ref pending) is { } frame)
                    {
                        if (frame.Lrc != Lrc(frame.Message + DleEtx))
                        {
                            await stream.WriteAsync(new byte[] { 0x15 });
                            continue;
                        }
                        await stream.WriteAsync(new byte[] { 0x06 });
                        string? reply = Answer(frame.Message);
                        await Task.Delay(150);
                        // A command sent right after this one supersedes its reply.
                        while (stream.DataAvailable && (n = stream.Read(bytes)) > 0) pending += Encoding.Latin1.GetString(bytes, 0, n);
                        if (reply == null || pending.Trim('\u0006').Length > 0) continue;
                        // The LRC covers the reply and its end marker.
                        string end = _p400 ? DleEtx : "\u0003";
                        var framed = Encoding.Latin1.GetBytes((_p400 ? DleStx : "\u0002") + reply + end + (char)Lrc(reply + end));
                        // A long P400 reply comes as a slow line delivers it: in two parts, the second after the
                        // driver's next read (it waits 1 s when nothing has arrived).
                        int part = _p400 && framed.Length > 64 ? framed.Length / 2 : framed.Length;
                        await stream.WriteAsync(framed.AsMemory(0, part));
                        if (part < framed.Length)
                        {
                            await Task.Delay(1500);
                            await stream.WriteAsync(framed.AsMemory(part));
                        }
                    }
                }
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// The next whole frame in the input (bytes before its start, such as the driver's ACKs, are dropped).
    /// </summary>
    private (string Message, char Lrc)? TakeFrame(ref string pending)
    {
        string start = _p400 ? DleStx : "18";
        int begin = pending.IndexOf(start, StringComparison.Ordinal);
        if (begin < 0) return null;
        int end = pending.IndexOf(DleEtx, begin + start.Length, StringComparison.Ordinal);
        if (end < 0 || end + 2 >= pending.Length) return null;
        var frame = (pending[(begin + start.Length)..end], pending[end + 2]);
        pending = pending[(end + 3)..];
        return frame;
    }

    private static string Field(string value, int width) => value.Length > width ? value[..width] : value.PadRight(width);

    private static string Size(string base64) => base64.Length.ToString("X2") + base64;

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// The reply to one command, computed from the ledger; null when the terminal sends none.
    /// </summary>
    private string? Answer(string message)
    {
        string command = message.Length >= 4 ? message[..4] : message;
        // The P400 puts one character between the response code and the command code (not in the status reply).
        string Head(string rc) => rc + (_p400 ? "0" : "") + command;
        string posId = "STANDIN1", now = DateTime.Now.ToString("yyyyMMdd"), time = DateTime.Now.ToString("HHmmss");
        switch (command)
        {
            case "GS12":
                return $"00GS12\u0001{posId}{_period:D3}0";
            case "GS11":
                return Head("00");
            case "GS03":
                return _p400 ? "00GS03" : null;
            case "GS02":
                return null;
            case "GS06":
            {
                var t = _terminal.Run(int.Parse(message.Substring(message.Length - (_p400 ? 11 : 8), 8)), null, false);
                if (!t.Approved) return Head("78");
                string receipt = Terminal.Receipt(t);
                if (!_p400)
                    return Head("00") + Field(t.Id, 10) + t.AuthCode + t.AmountCents.ToString("D8") + Field(t.Message, 32) + "000" + receipt;
                return Head("00") + Field(t.Id, 10) + now + posId + $"{_period:D3}{int.Parse(t.Id) % 1000:D3}001" + Field("************4242", 20)
                    + time + t.AmountCents.ToString("D8") + "0000" + "00" + "000" + Field(t.AuthCode, 20) + "000" + "C" + "0"
                    + Field(t.Message, 40) + Size(Base64(receipt)) + Size(Base64(receipt));
            }
            case "GS07" when _p400:
            {
                // GS07 STX, ten zeros, 0x01, the reference of the payment, the amount in seven digits.
                string data = message[16..];
                var t = _terminal.Run(int.Parse(data[^7..]), data[..^7], true);
                if (!t.Approved) return Head("78");
                string receipt = Terminal.Receipt(t);
                return Head("00") + Field(t.Id, 10) + posId + $"{_period:D3}{int.Parse(t.Id) % 1000:D3}" + Field("************4242", 20)
                    + now + time + t.AmountCents.ToString("D8") + "C" + Size(Base64(receipt)) + Size(Base64(receipt));
            }
            case "GS05":
            {
                var paid = _terminal.ClosePeriod();
                int total = paid.Sum(t => t.IsRefund ? -t.AmountCents : t.AmountCents);
                string receipt = $"FECHO DO PERIODO {_period:D3}\nTRANSACOES {paid.Count}\nTOTAL {total / 100m:0.00} EUR";
                string reply = _p400
                    ? Head("00") + now + posId + $"{_period:D3}{paid.Count:D3}001" + "1" + "0" + time + "0000" + Field("MERCHANT", 15)
                        + (total < 0 ? "-" : "+") + Math.Abs(total).ToString("D10") + "000" + Size(Base64(receipt))
                    : Head("00") + now + $"{_period:D3}{paid.Count:D3}000" + receipt;
                _period++;
                return reply;
            }
            case "GS04":
            {
                string receipt = $"ABERTURA DO PERIODO {_period:D3}";
                return _p400 ? Head("00") + posId + "0" + $"{_period:D3}000" + Size(Base64(receipt)) : Head("00") + now + $"{_period:D3}000000" + receipt;
            }
            default:
                return Head("FF");
        }
    }
}

// Stand-in for the payment terminals and gateways the TPA drivers talk to (none can be reached here): one loopback
// web program that keeps real state. A payment gets an id and moves from waiting for the card to its result on the
// next status read; it is declined above the terminal's limit (AmountLimitCents, default 500000); a refund must name
// an approved payment and may return at most what is left of it.
// Start: dotnet PaymentTerminals.dll --urls "http://127.0.0.1:5400;http://127.0.0.1:2000;http://127.0.0.1:8080;http://127.0.0.1:8887"
// (the Comercia, MB Connect and Paytef devices are reached on their fixed ports) [--IngenicoPort 5401]
// [--VerifoneVX ./COM7] [--VerifoneP400 ./COM8] (serial terminals on ptys, see SerialTerminals.cs)
using System.Net;

namespace PaymentTerminals;

public class Terminal
{
    public class Transaction
    {
        public string Id { get; init; } = "";
        public int AmountCents { get; init; }
        public bool IsRefund { get; init; }
        public string? Reference { get; init; }
        public int Reads { get; set; }
        public bool Finished { get; set; }
        public bool Approved { get; set; }
        public string Message { get; set; } = "APRESENTE O CARTÃO";
        public int RefundedCents { get; set; }
        public string AuthCode { get; } = Random.Shared.Next(100000, 999999).ToString();
    }

    private readonly Dictionary<string, Transaction> _transactions = new();
    private readonly int _limitCents;
    private int _nextId = 1000;
    private int _closedUpTo;

    public Terminal(int limitCents) => _limitCents = limitCents;

    public Transaction Start(int amountCents, string? reference, bool isRefund)
    {
        lock (_transactions)
        {
            var transaction = new Transaction { Id = (++_nextId).ToString(), AmountCents = amountCents, Reference = reference, IsRefund = isRefund };
            _transactions[transaction.Id] = transaction;
            return transaction;
        }
    }

    public Transaction? Find(string id)
    {
        lock (_transactions) return _transactions.GetValueOrDefault(id);
    }

    /// <summary>
    /// The first read shows the terminal waiting for the card; the second gives the result.
    /// </summary>
    public Transaction? Read(string id)
    {
        lock (_transactions)
        {
            if (!_transactions.TryGetValue(id, out var t)) return null;
            if (!t.Finished && ++t.Reads >= 2) Decide(t);
            return t;
        }
    }

    /// <summary>
    /// A transaction decided at once, for the terminals that answer in the same call.
    /// </summary>
    public Transaction Run(int amountCents, string? reference, bool isRefund)
    {
        lock (_transactions)
        {
            var t = Start(amountCents, reference, isRefund);
            Decide(t);
            return t;
        }
    }

    public Transaction? Last()
    {
        lock (_transactions) return _transactions.Values.Where(t => t.Finished).MaxBy(t => int.Parse(t.Id));
    }

    /// <summary>
    /// The approved transactions since the last close of the period, which this call closes.
    /// </summary>
    public List<Transaction> ClosePeriod()
    {
        lock (_transactions)
        {
            var since = _transactions.Values.Where(t => t.Approved && int.Parse(t.Id) > _closedUpTo).OrderBy(t => int.Parse(t.Id)).ToList();
            _closedUpTo = _nextId;
            return since;
        }
    }

    public bool Cancel()
    {
        lock (_transactions)
        {
            var open = _transactions.Values.FirstOrDefault(t => !t.Finished);
            if (open == null) return false;
            open.Finished = true;
            open.Message = "CANCELADO";
            return true;
        }
    }

    private void Decide(Transaction t)
    {
        t.Finished = true;
        if (t.AmountCents <= 0)
            t.Message = "MONTANTE INVÁLIDO";
        else if (!t.IsRefund)
        {
            t.Approved = t.AmountCents <= _limitCents;
            t.Message = t.Approved ? "APROVADO" : "RECUSADO";
        }
        else if (t.Reference == null || !_transactions.TryGetValue(t.Reference, out var paid) || !paid.Approved || paid.IsRefund)
            t.Message = "REFERÊNCIA DESCONHECIDA";
        else if (paid.AmountCents - paid.RefundedCents < t.AmountCents)
            t.Message = "MONTANTE SUPERIOR AO PAGAMENTO";
        else
        {
            paid.RefundedCents += t.AmountCents;
            t.Approved = true;
            t.Message = "DEVOLUÇÃO APROVADA";
        }
    }

    public static string Receipt(Transaction t) =>
        $"{(t.IsRefund ? "DEVOLUCAO" : "COMPRA")}\n{t.AmountCents / 100m:0.00} EUR\nAUT {t.AuthCode}\nREF {t.Id}\n{t.Message}";
}

public static class PaymentTerminalsProgram
{
    public static int IngenicoPort { get; private set; }

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var terminal = new Terminal(int.TryParse(app.Configuration["AmountLimitCents"], out var limit) ? limit : 500000);
        MapP630Simulator(app, terminal);
        Devices.MapComercia(app, terminal);
        Devices.MapMBConnect(app, terminal);
        Devices.MapPaytef(app, terminal);
        Devices.MapPaymentSense(app, terminal);
        Devices.MapGateway(app, terminal);
        Devices.MapRevolut(app, terminal);
        Devices.MapVivaWallet(app, terminal);
        var ingenico = Devices.StartIngenico(int.TryParse(app.Configuration["IngenicoPort"], out var port) ? port : 5401);
        IngenicoPort = ((IPEndPoint)ingenico.LocalEndpoint).Port;
        app.Lifetime.ApplicationStopping.Register(ingenico.Stop);
        foreach (var (key, p400) in new[] { ("VerifoneVX", false), ("VerifoneP400", true) })
        {
            if (app.Configuration[key] is not { } pty) continue;
            var serial = new SerialTerminal(terminal, p400, pty);
            app.Lifetime.ApplicationStopping.Register(serial.Dispose);
        }
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();

    private record SimRequest(int AmountCents, string? Reference);

    // The P630 simulator routes TPAVerifoneP630Simulator calls.
    private static void MapP630Simulator(WebApplication app, Terminal terminal)
    {
        app.MapPost("/sim/purchase", (SimRequest r) => Results.Json(new { id = terminal.Start(r.AmountCents, r.Reference, false).Id }));
        app.MapPost("/sim/refund", (SimRequest r) => Results.Json(new { id = terminal.Start(r.AmountCents, r.Reference, true).Id }));
        app.MapGet("/sim/status/{id}", (string id) => terminal.Read(id) is { } t
            ? Results.Json(new
            {
                t.Id,
                State = t.Finished ? "DONE" : "WAITING_CARD",
                ScreenMessage = t.Message,
                t.Finished,
                Success = t.Approved,
                AuthResult = t.Approved ? (t.IsRefund ? "REFUNDED" : "AUTHORIZED") : "DECLINED",
                AuthCode = t.Approved ? t.AuthCode : null,
                ReferenceNumber = t.Id,
                AuthResponseText = t.Finished ? t.Message : null,
                CustomerReceipt = t.Approved ? Terminal.Receipt(t) : null,
                MerchantReceipt = t.Approved ? Terminal.Receipt(t) : null,
            })
            : Results.NotFound());
        app.MapGet("/sim/details", () => Results.Json(new { State = "CONNECTED" }));
        app.MapPost("/sim/cancel", () => Results.Json(new { Ok = terminal.Cancel() }));
    }
}

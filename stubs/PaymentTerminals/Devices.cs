// The HTTP APIs of the terminals and gateways the TPA drivers call, over the shared Terminal ledger (see
// PaymentTerminals.cs). Amounts arrive in euros or cents as each API has them.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace PaymentTerminals;

public static class Devices
{
    private static int Cents(JsonNode? euros) => (int)Math.Round((decimal)euros! * 100);

    private static async Task<JsonNode> Body(HttpRequest request) =>
        await JsonNode.ParseAsync(request.Body) ?? new JsonObject();

    private static string Receipt(Terminal.Transaction t) => Terminal.Receipt(t);

    // Comercia device API (its port is 2000).
    public static void MapComercia(WebApplication app, Terminal terminal)
    {
        object Ticket(Terminal.Transaction t) => new
        {
            resultCode = t.Approved ? 0 : 1,
            resultMessage = t.Message,
            orderId = t.Reference,
            ticket = new { Id = t.Id, Status = t.Approved ? "0" : "1", SignatureIndicator = 0 },
        };
        app.MapPost("/v1/device/init", () => Results.Json(new { resultCode = 1000, resultMessage = "OK" }));
        app.MapGet("/v1/device/info", () => Results.Json(new { resultCode = 0, resultMessage = "OK" }));
        app.MapPost("/v1/transactions/payment", async (HttpRequest r) => Results.Json(Ticket(terminal.Run(Cents((await Body(r))["Amount"]), null, false))));
        app.MapPost("/v1/transactions/refund", async (HttpRequest r) =>
        {
            var body = await Body(r);
            return Results.Json(Ticket(terminal.Run(body["Amount"] == null ? 0 : Cents(body["Amount"]), (string?)body["OrderId"], true)));
        });
        app.MapGet("/v1/transactions/last", () => terminal.Last() is { } t ? Results.Json(Ticket(t)) : Results.Json(new { resultCode = 1, resultMessage = "SEM TRANSAÇÕES" }));
        // A period with nothing to close is refused.
        app.MapGet("/v1/reporting/closure", () => terminal.ClosePeriod() is { Count: > 0 } closed ? Results.Json(new
        {
            resultCode = 0,
            report = new { operation = new { payload = new { report = new { transactions = closed.Select(t => new { Id = t.Id, Status = "0", SignatureIndicator = 0 }) } } } },
        }) : Results.Json(new { resultCode = 3001, resultMessage = "SEM TRANSAÇÕES PARA FECHAR" }));
    }

    // MB Connect device API (its port is 8080).
    public static void MapMBConnect(WebApplication app, Terminal terminal)
    {
        app.MapGet("/terminalStatus", () => Results.Json(new { message = "OK" }));
        app.MapPost("/payment", async (HttpRequest r) =>
        {
            var t = terminal.Run(Cents((await Body(r))["total"]), null, false);
            return Results.Json(new
            {
                transactionId = t.Id,
                paymentData = new
                {
                    resultStatus = t.Approved ? "SUCCESS" : "DECLINED", reference = t.Id, serverId = "1", sdkId = "1",
                    serverDateTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss"), transactionType = "PURCHASE", paymentType = "CARD", authorizationType = "ONLINE",
                },
            });
        });
        app.MapPost("/refund", async (HttpRequest r) =>
        {
            var body = await Body(r);
            var t = terminal.Run(Cents(body["amount"]), (string?)body["refundTransactionId"], true);
            return Results.Json(new { refundData = new { resultStatus = t.Approved ? "SUCCESS" : "DECLINED", message = t.Message } });
        });
    }

    // Paytef device API (its port is 8887): start a transaction, then poll it.
    public static void MapPaytef(WebApplication app, Terminal terminal)
    {
        string? current = null;
        // The pinpad status is a fixed answer of one ready pinpad, whatever the terminal is doing,
        // unlike a real pinpad, which reports its actual state.
        app.MapPost("/pinpad/status", () => Results.Json(new { result = new { datacenterMessage = "OK", pinpads = new[] { new { status = "ready" } } } }));
        app.MapPost("/transaction/start", async (HttpRequest r) =>
        {
            var body = await Body(r);
            bool refund = (string?)body["opType"] == "refund";
            current = terminal.Start((int)body["requestedAmount"]!, refund ? body["operationDetails"]?["previousOperationNumber"]?.ToString() : null, refund).Id;
            return Results.Json(new { info = new { started = true } });
        });
        app.MapPost("/transaction/poll", () =>
        {
            var t = current == null ? null : terminal.Read(current);
            if (t == null || !t.Finished)
                return Results.Json(new { info = new { transactionStatus = "waitingCard" }, result = (object?)null });
            return Results.Json(new
            {
                info = new { transactionStatus = "finished" },
                result = new { approved = t.Approved, failed = !t.Approved, resultText = t.Message, needsSignature = false, paytefOperationNumber = t.Id },
            });
        });
    }

    // PaymentSense cloud API, under the ApiUrl the station's settings give (e.g. http://127.0.0.1:5400/).
    public static void MapPaymentSense(WebApplication app, Terminal terminal)
    {
        object Lines(string text) => text.Split('\n').Select(line => new { format = Array.Empty<string>(), type = "TEXT", value = line });
        app.MapGet("/pac/terminals", () => Results.Json(new { terminals = new[] { new { tid = "PS1", status = "AVAILABLE" } } }));
        app.MapPost("/pac/terminals/{tid}/transactions", async (HttpRequest r) =>
        {
            var body = await Body(r);
            return Results.Json(new { requestId = terminal.Start((int)body["Amount"]!, null, (string?)body["TransactionType"] == "REFUND").Id });
        });
        app.MapGet("/pac/terminals/{tid}/transactions/{id}", (string id) => terminal.Read(id) is { } t
            ? Results.Json(new
            {
                requestId = t.Id,
                transactionId = t.Id,
                transactionResult = t.Finished ? (t.Approved ? "SUCCESSFUL" : t.Message == "CANCELADO" ? "CANCELLED" : "DECLINED") : null,
                notifications = t.Finished ? Array.Empty<string>() : new[] { "PRESENT_CARD" },
                receiptLines = new { MERCHANT = Lines(Receipt(t)), CUSTOMER = Lines(Receipt(t)) },
            })
            : Results.NotFound());
        // The transaction id in the route is ignored, because terminal.Cancel() takes no id and
        // cancels whatever the terminal is running. The real API cancels only the transaction that
        // the path names.
        app.MapDelete("/pac/terminals/{tid}/transactions/{id}", () => terminal.Cancel() ? Results.Ok() : Results.BadRequest());
        string? report = null;
        app.MapPost("/pac/terminals/{tid}/reports", () =>
        {
            var closed = terminal.ClosePeriod();
            report = $"FECHO DO DIA\n{closed.Count(t => !t.IsRefund)} PAGAMENTOS {closed.Where(t => !t.IsRefund).Sum(t => t.AmountCents) / 100m:0.00} EUR\n" +
                     $"{closed.Count(t => t.IsRefund)} DEVOLUÇÕES {closed.Where(t => t.IsRefund).Sum(t => t.AmountCents) / 100m:0.00} EUR";
            return Results.Json(new { requestId = "R" + DateTime.UtcNow.Ticks });
        });
        // The report id is ignored. This route returns the lines of the last report posted, or one
        // empty line if none has been posted, unlike the real API, which looks up the report that
        // the id names.
        app.MapGet("/pac/terminals/{tid}/reports/{id}", () => Results.Json(new { notifications = new[] { "REPORT_FINISHED" }, reportLines = Lines(report ?? "") }));
    }

    // The payment gateway (Paybyrd, and the EvraRa services of Viva Wallet and SumUp), under EVRARA_BASE_URL.
    public static void MapGateway(WebApplication app, Terminal terminal)
    {
        var byGatewayId = new Dictionary<string, Terminal.Transaction>();
        object Envelope(int status, object? content = null) => new { Response = new { StatusCode = status, StatusMessage = status < 300 ? "OK" : "ERROR", Content = content } };
        Terminal.Transaction Remember(string? zsId, Terminal.Transaction t) { lock (byGatewayId) byGatewayId[zsId ?? t.Id] = t; return t; }
        Terminal.Transaction? Recall(string? id) { lock (byGatewayId) return id != null && byGatewayId.TryGetValue(id, out var t) ? t : terminal.Find(id ?? ""); }

        app.MapPost("/v1.0/paybyrd/payment", async (HttpRequest r) =>
        {
            var body = await Body(r);
            var t = terminal.Run(Cents(decimal.Parse((string)body["data"]!["amount"]!, System.Globalization.CultureInfo.InvariantCulture)), null, false);
            return Results.Json(Envelope(201, new { service_response = new { transactionId = t.Id } }), statusCode: 201);
        });
        app.MapPost("/v1.0/paybyrd/status", async (HttpRequest r) =>
        {
            var t = Recall((string?)(await Body(r))["data"]?["transaction_id"]);
            return t == null ? Results.Json(Envelope(404), statusCode: 404)
                : Results.Json(Envelope(200, new { service_response = new { status = t.Approved ? "SUCCESS" : "DENIED", transactionId = t.Id, description = t.Message } }));
        });

        foreach (var prefix in new[] { "viva", "sumup" })
        {
            app.MapGet($"/{prefix}/webhook/status", () => Results.Json(Envelope(200)));
            app.MapPost($"/{prefix}/webhook/create", () => Results.Json(Envelope(200)));
            foreach (var resource in new[] { "payment", "checkout/payment" })
                app.MapPost($"/{prefix}/{resource}", async (HttpRequest r) =>
                {
                    var body = await Body(r);
                    var t = Remember((string?)body["zs_transaction_id"], terminal.Run(Cents(body["data"]?["amount"] ?? body["amount"]), null, false));
                    return Results.Json(Envelope(201, new { zs_transaction_id = (string?)body["zs_transaction_id"], status = "PENDING" }), statusCode: 201);
                });
            foreach (var resource in new[] { "refund", "checkout/refund" })
                app.MapPost($"/{prefix}/{resource}", async (HttpRequest r) =>
                {
                    var body = await Body(r);
                    var data = body["data"];
                    string? reference = (string?)(data?["transaction_id"] ?? data?["transactionId"] ?? body["zs_transaction_id"]);
                    int cents = data?["amount"] != null ? Cents(data["amount"]) : Recall(reference)?.AmountCents ?? 0;
                    var t = Remember((string?)body["zs_transaction_id"], terminal.Run(cents, Recall(reference)?.Id ?? reference, true));
                    return t.Approved
                        ? Results.Json(Envelope(201, new { zs_transaction_id = (string?)body["zs_transaction_id"], status = "PENDING" }), statusCode: 201)
                        : Results.Json(Envelope(422, new { errors = new[] { new { code = "422", message = t.Message } } }), statusCode: 422);
                });
            foreach (var resource in new[] { "status", "checkout/status" })
                app.MapPost($"/{prefix}/{resource}", async (HttpRequest r) =>
                {
                    var body = await Body(r);
                    var data = body["data"];
                    var t = Recall((string?)(data?["transaction_id"] ?? body["zs_transaction_id"]));
                    if (t == null) return Results.Json(Envelope(404, new { errors = new[] { new { message = "transação desconhecida" } } }), statusCode: 404);
                    string status = t.Approved ? "SUCCESSFUL" : "FAILED";
                    return Results.Json(Envelope(200, new
                    {
                        status, errors = t.Approved ? [] : new object[] { new { code = "DECLINED", message = t.Message } }, zs_transaction_id = (string?)(data?["transaction_id"] ?? body["zs_transaction_id"]),
                        service_response = new { id = t.Id, EventData = new { MerchantTrns = t.Id }, payload = new { transaction_id = t.Id, status } },
                        checkout_service_response = new { merchantReference = t.Id },
                    }));
                });
        }
        var devices = new Dictionary<string, string>();
        object Device(string id, string name) => new { id, name, status = "PAIRED", device = new { identifier = "SN-" + id } };
        app.MapGet("/sumup/device", async (HttpRequest r) =>
        {
            string? serial = (string?)(await Body(r))["data"]?["terminalserialnumber"];
            lock (devices) return serial != null && devices.ContainsKey(serial) ? Results.Json(Envelope(200, new { service_response = Device(serial, devices[serial]) })) : Results.Json(Envelope(400, new { errors = new[] { new { message = "dispositivo desconhecido" } } }));
        });
        app.MapPost("/sumup/device", async (HttpRequest r) =>
        {
            var data = (await Body(r))["data"];
            string code = (string?)data?["pairing_code"] ?? "";
            // A pairing code of four or more characters always pairs, and the device id is simply
            // "D" followed by the code. A real pairing only succeeds for a code shown on an actual
            // terminal.
            if (code.Length < 4) return Results.Json(Envelope(422, new { errors = new[] { new { message = "código de emparelhamento inválido" } } }));
            string id = "D" + code;
            lock (devices) devices[id] = (string?)data?["name"] ?? id;
            return Results.Json(Envelope(200, new { service_response = Device(id, devices[id]) }));
        });
        app.MapDelete("/sumup/device", async (HttpRequest r) =>
        {
            string? serial = (string?)(await Body(r))["data"]?["terminalserialnumber"];
            lock (devices) return serial != null && devices.Remove(serial) ? Results.Json(Envelope(200, new { service_response = new { id = serial } })) : Results.Json(Envelope(400, new { errors = new[] { new { message = "dispositivo desconhecido" } } }));
        });
        app.MapGet("/sumup/devices", () => { lock (devices) return Results.Json(Envelope(200, new { service_response = new { items = devices.Select(d => Device(d.Key, d.Value)) } })); });
    }

    // Revolut merchant API, under REVOLUT_BASE_URL: orders, payment intents on a terminal, payments, refunds.
    public static void MapRevolut(WebApplication app, Terminal terminal)
    {
        var orders = new Dictionary<string, int>();
        var intents = new Dictionary<string, (string Order, Terminal.Transaction Payment)>();
        app.MapPost("/api/orders", async (HttpRequest r) =>
        {
            int amount = (int)(await Body(r))["amount"]!;
            string id = "O" + Guid.NewGuid().ToString("N")[..8];
            lock (orders) orders[id] = amount;
            return Results.Json(new { id, state = "pending", amount, currency = "EUR" }, statusCode: 201);
        });
        // The terminal list is fixed: one terminal that is always online. The real API lists the
        // merchant's actual terminals and their current state.
        app.MapGet("/api/terminals", () => Results.Json(new { terminals = new[] { new { id = "TERM1", status = "online", online = true, name = "Stand-in", type = "terminal", serial_number = "SN-TERM1" } } }));
        app.MapGet("/api/locations", () => Results.Json(new[] { new { id = "LOC1", name = "Loja", type = "physical", address = new { street_line_1 = "Rua 1", city = "Lisboa" } } }));
        app.MapPost("/api/orders/{order}/payment-intents", async (string order, HttpRequest r) =>
        {
            var body = await Body(r);
            lock (orders) if (!orders.ContainsKey(order)) return Results.NotFound(new { message = "order not found" });
            var t = terminal.Start((int)body["amount"]!, order, false);
            string id = "I" + t.Id;
            lock (intents) intents[id] = (order, t);
            return Results.Json(new { id, order_id = order, state = "pending" }, statusCode: 201);
        });
        app.MapGet("/api/payment-intents/{id}", (string id) =>
        {
            (string Order, Terminal.Transaction Payment) intent;
            lock (intents) if (!intents.TryGetValue(id, out intent)) return Results.NotFound(new { message = "intent not found" });
            var t = terminal.Read(intent.Payment.Id)!;
            string state = !t.Finished ? "processing" : t.Message == "CANCELADO" ? "cancelled" : "completed";
            return Results.Json(new { id, order_id = intent.Order, state, payment_id = t.Finished ? "P" + t.Id : null });
        });
        // The intent id is only echoed back. terminal.Cancel() cancels whatever the terminal is
        // running, unlike the real API, which cancels only the intent that the path names.
        app.MapPost("/api/payment-intents/{id}/cancel", (string id) => terminal.Cancel() ? Results.Ok(new { id, state = "cancelled" }) : Results.UnprocessableEntity(new { message = "nothing to cancel" }));
        // The card brand and last four digits are fixed values, whatever card was used. The real
        // API reports the card that actually paid.
        app.MapGet("/api/payments/{id}", (string id) => terminal.Find(id.TrimStart('P')) is { } t
            ? Results.Json(new { id, state = t.Approved ? "captured" : "declined", amount = t.AmountCents, currency = "EUR", payment_method = new { type = "card", card = new { card_brand = "VISA", last_four = "4242" } } })
            : Results.NotFound(new { message = "payment not found" }));
        app.MapPost("/api/orders/{order}/refund", async (string order, HttpRequest r) =>
        {
            var paid = intentsOf(order);
            var t = terminal.Run((int)(await Body(r))["amount"]!, paid?.Id ?? order, true);
            return t.Approved ? Results.Json(new { id = "R" + t.Id, state = "completed" }, statusCode: 201) : Results.UnprocessableEntity(new { message = t.Message });
        });
        Terminal.Transaction? intentsOf(string order) { lock (intents) return intents.Values.Where(i => i.Order == order && i.Payment.Approved).Select(i => i.Payment).FirstOrDefault(); }
    }

    // Viva Wallet cloud API, under VIVAWALLET_ACCOUNTS_URL and VIVAWALLET_API_URL.
    public static void MapVivaWallet(WebApplication app, Terminal terminal)
    {
        // A token is issued for any request, with no credentials checked, and no other route in
        // this API checks it. A real token endpoint refuses bad client credentials.
        app.MapPost("/connect/token", () => Results.Json(new { access_token = Guid.NewGuid().ToString("N"), expires_in = 3600, token_type = "Bearer", scope = "payments" }));
        app.MapPost("/checkout/v2/orders", async (HttpRequest r) =>
        {
            var body = await Body(r);
            int amount = (int)(body["Amount"] ?? body["amount"])!;
            // An order of no amount is refused.
            if (amount <= 0) return Results.BadRequest(new { message = "invalid amount" });
            return Results.Json(new { orderCode = long.Parse(terminal.Start(amount, null, false).Id) });
        });
        app.MapGet("/api/orders/{code}", (string code) => terminal.Read(code) is { } t
            ? Results.Json(new { OrderCode = long.Parse(t.Id), RequestAmount = t.AmountCents, StateId = !t.Finished ? 0 : t.Approved ? 3 : 2 })
            : Results.NotFound());
        app.MapDelete("/api/orders/{code}", (string code) =>
        {
            var paid = terminal.Find(code);
            if (paid == null) return Results.NotFound();
            var t = terminal.Run(paid.AmountCents, code, true);
            return Results.Json(new { OrderCode = long.TryParse(code, out var c) ? c : 0, Success = t.Approved, ErrorCode = t.Approved ? 0 : 404, ErrorText = t.Approved ? null : t.Message });
        });
    }

    /// <summary>
    /// Ingenico over TCP: messages with a 4-character length prefix; answers the status (M000) and the supervisor
    /// command.
    /// </summary>
    public static TcpListener StartIngenico(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(async () =>
                {
                    using var _ = client;
                    var stream = client.GetStream();
                    var buffer = new byte[1024];
                    int n;
                    while ((n = await stream.ReadAsync(buffer)) > 0)
                    {
                        string message = Encoding.ASCII.GetString(buffer, 0, n);
                        string reply = message.Contains("M00005")
                            ? "M000" + "000" + "INGENICO STANDIN".PadRight(16) + "PROFILE-01".PadRight(20) + "2"
                            : "M005000";
                        byte[] bytes = Encoding.ASCII.GetBytes(reply.Length.ToString("D4") + reply);
                        await stream.WriteAsync(bytes);
                    }
                });
            }
        });
        return listener;
    }
}

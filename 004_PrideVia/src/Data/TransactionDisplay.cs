namespace PrideVia.Data;

using PrideVia.Properties;

/// <summary>
/// How the transaction journal is SHOWN (list and detail). The stored values stay culture-neutral
/// English — the sync payload is an agreed contract with the feed partner — this only translates
/// on the way to the operator.
/// </summary>
public static class TransactionDisplay
{
    /// <summary>The known operations, for the history filter (culture-neutral keys).</summary>
    public static IReadOnlyList<string> AllOperations { get; } =
        ["Payment", "Deposit", "Dispense", "Exchange",
         "CashIn", "CashOut", "Replenishment", "Collect"];

    /// <summary>Operator-facing label for an operation key (falls back to the key itself).</summary>
    public static string OperationLabel(string? operation) => operation switch
    {
        "Payment" => LocalizedText.Get("OpPayment", "Pagamento"),
        "Deposit" => LocalizedText.Get("OpDeposit", "Depósito"),
        "Dispense" => LocalizedText.Get("OpDispense", "Dispensa"),
        "Exchange" => LocalizedText.Get("OpExchange", "Troco"),
        "CashIn" => LocalizedText.Get("OpCashIn", "Entrada"),
        "CashOut" => LocalizedText.Get("OpCashOut", "Saída"),
        "Replenishment" => LocalizedText.Get("OpReplenishment", "Abastecimento"),
        "Collect" => LocalizedText.Get("OpCollect", "Recolha"),
        _ => operation ?? string.Empty
    };

    /// <summary>
    /// The breakdown rows shown under a SAFE collect — ONLY a safe collect fills any of them
    /// (HeldCents is 0 and HandOver null for every other operation). Each row is a label and its value.
    /// </summary>
    public static IReadOnlyList<(string Detail, string Amount)> SafeDetails(TransactionLog log, Func<int, string> amount)
    {
        var rows = new List<(string, string)>();
        // Any other operation, or a Collect with HeldCents 0 and no hand-over, returns an empty
        // list.
        if (log.Operation != "Collect" || (log.HeldCents == 0 && log.HandOver is null)) return rows;

        // Moved is the collected amount minus the part already in the safe, e.g. collected 5000
        // and stored 2000 shows 3000.
        rows.Add((LocalizedText.Get("HistoryDetailMoved", "Movido"), amount(log.CollectedCents - log.StoredCents)));
        rows.Add((LocalizedText.Get("TicketAlreadyInSafe", "Já no cofre"), amount(log.StoredCents)));
        // Clamped at zero: held 1500 with stored 2000 shows 0, not -500.
        rows.Add((LocalizedText.Get("HistoryDetailExcess", "Excedente"), amount(Math.Max(0, log.HeldCents - log.StoredCents))));
        // This row appears only once a hand-over recorded an amount. It is null on old rows and
        // before the close.
        if (log.RemovedCents is { } removed)
            rows.Add((LocalizedText.Get("HistoryDetailRemoved", "Retirado dos cofres"), amount(removed)));
        // The hand-over row is always present. A null HandOver shows the "not done" label.
        rows.Add((LocalizedText.Get("HistoryDetailHandOver", "Entrega"), HandOverLabel(log.HandOver)));
        return rows;
    }

    /// <summary>Label for a hand-over outcome (already plain operator words).</summary>
    public static string HandOverLabel(string? handOver) => handOver switch
    {
        "Done" => LocalizedText.Get("HistoryHandOverDone", "Cofres esvaziados"),
        "Abandoned" => LocalizedText.Get("HistoryHandOverAbandoned", "Fechada sem esvaziar"),
        "Failed" => LocalizedText.Get("HistoryHandOverFailed", "Falhou"),
        "Empty" => LocalizedText.Get("HistoryHandOverEmpty", "Nada a retirar"),
        _ => LocalizedText.Get("HistoryHandOverNone", "Não feita"),
    };

    /// <summary>Label for an employee id + name pair.</summary>
    public static string EmployeeLabel(string? id, string? name)
    {
        bool hasName = !string.IsNullOrWhiteSpace(name);
        bool hasId = !string.IsNullOrWhiteSpace(id);
        // Both present gives "name (id)", e.g. "X (42)". Whitespace-only parts count as absent.
        if (hasName && hasId) return name + " (" + id + ")";
        if (hasName) return name!;
        if (hasId) return id!;
        return LocalizedText.Get("HistoryNoEmployee", "—");
    }
}

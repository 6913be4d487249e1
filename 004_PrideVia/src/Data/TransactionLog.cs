namespace PrideVia.Data;

/// <summary>
/// One row per transaction, so an external application can list pays, dispenses and cash in/out — not just
/// total ins and outs. The application agreed it contains what this row carries and nothing else.
/// </summary>
public sealed class TransactionLog
{
    /// <summary>
    /// Generated on construction as 32 hex digits without hyphens ("N"), so the id is known before
    /// the row is saved.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Operation { get; set; } = string.Empty; // Payment | Deposit | Dispense | Exchange | CashIn | CashOut | Replenishment | Collect
    /// <summary>
    /// Defaults to now. Both Record overloads overwrite it.
    /// </summary>
    public DateTime TimestampUtc { get; set; } = DateTime.UtcNow;
    public string? Result { get; set; }                    // raw result/state code
    public string? ResultText { get; set; }                // human-readable result text

    public bool Success { get; set; }
    public int DepositedCents { get; set; }                // cents inserted by the customer
    public int DispensedCents { get; set; }                // cents paid out to the customer
    public int CollectedCents { get; set; }                // cents moved into the device's cash reserve
    /// <summary>
    /// The part of the moved amount that was already stored in the safe — appended column, default 0
    /// for every other operation and older rows. CollectedCents is what was moved, not what ended up
    /// in the safe cassette.
    /// </summary>
    public int StoredCents { get; set; }
    /// <summary>
    /// What the operation found in the machine (safe collect). 0 for every other operation; appended
    /// column, default 0 on old rows.
    /// </summary>
    public int HeldCents { get; set; }
    /// <summary>
    /// What was pulled out of the machine's cassettes at the hand-over. Appended column, null on old
    /// rows and for every entry without a hand-over.
    /// </summary>
    public int? RemovedCents { get; set; }
    /// <summary>
    /// Hand-over outcome of a whole-safe collect — appended column, null for every other operation
    /// and old rows: null means not done. "Done" = cassettes emptied, "Abandoned" = closed without
    /// emptying, "Failed" = error path, "Empty" = nothing to remove.
    /// </summary>
    public string? HandOver { get; set; }
    /// <summary>
    /// The "[]" default keeps the column valid JSON even with no denominations.
    /// </summary>
    public string DenominationsJson { get; set; } = "[]";  // [{ "Section", "Value", "Pieces" }]

    public string? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public string Host { get; set; } = string.Empty;

    /// <summary>
    /// Both start unset on a new row.
    /// </summary>
    public bool Synced { get; set; }
    public DateTime? SyncedAtUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Serialized by System.Text.Json with its default naming, so the JSON keys are Section, Value and
/// Pieces.
/// </summary>
public sealed record DenominationEntry(string Section, int Value, int Pieces);

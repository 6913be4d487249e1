using PrideVia.Printing;

namespace PrideVia.Data;

using System.Text.Json;
using Microsoft.Extensions.Logging;

/// <summary>
/// Records one row per transaction for the external application to pick up. Failures never propagate into
/// the caller: a broken journal must not break a paying customer.
/// </summary>
public sealed class TransactionJournal
{
    private readonly ILogger<TransactionJournal> _logger;
    private readonly TransactionLogRepository _repository;
    private readonly IEmployeeContext _employee;

    public TransactionJournal(ILogger<TransactionJournal> logger, TransactionLogRepository repository, IEmployeeContext employee)
    {
        _logger = logger;
        _repository = repository;
        _employee = employee;
    }

    /// <summary>
    /// External transactions (non-matching pays, dispenses from outside the customer flow): there is no ticket,
    /// so the amounts are passed in directly and the denominations arrive as JSON.
    /// </summary>
    public void Record(string operation, string? resultCode, string? resultText, bool success,
        int depositedCents, int dispensedCents, int collectedCents, string? denominationsJson = null)
    {
        try
        {
            // Amounts are stored as given and are not checked against the denomination JSON.
            var log = new TransactionLog
            {
                Operation = operation,
                TimestampUtc = DateTime.UtcNow,
                Result = string.IsNullOrWhiteSpace(resultCode) ? null : resultCode,
                ResultText = string.IsNullOrWhiteSpace(resultText) ? null : resultText,
                Success = success,
                DepositedCents = depositedCents,
                DispensedCents = dispensedCents,
                CollectedCents = collectedCents,
                DenominationsJson = string.IsNullOrWhiteSpace(denominationsJson) ? "[]" : denominationsJson,
                EmployeeId = _employee.Id,
                EmployeeName = _employee.Name,
                Host = Properties.App.Default.host
            };

            // The result of Add is ignored here, unlike the ticket overload, so a failed save from
            // this path is not reported to the caller.
            _repository.Add(log);
        }
        catch (Exception ex)
        {
            // Last-resort guard against infrastructure faults (context/file unavailable, connection
            // problems…). A broken journal must never break the caller.
            _logger.LogError(ex, "Failed to record external {Operation} transaction log", operation);
        }
    }

    /// <summary>The full ticket is the single source of truth for the logged amounts. Returns the new
    /// transaction's id (persisted), or null when the record could not be saved.</summary>
    public string? Record(string operation, string resultCode, bool success,
        TicketData ticket, int? collectedCents = null, int storedCents = 0, int heldCents = 0)
    {
        try
        {
            // Every line of every section, tagged with the section code, or its title when the
            // code is null.
            var denominations = ticket.Sections
                .SelectMany(section => section.Lines.Select(line => new DenominationEntry(
                    section.Code ?? section.Title, line.ValueCents, line.Pieces)))
                .ToList();
            var log = new TransactionLog
            {
                Operation = operation,
                // Keep UTC across SQLite: DateTime.Kind round-trips as Unspecified, which would silently
                // shift the meaning of the column when the host machine's clock is not UTC.
                TimestampUtc = ticket.Timestamp.ToUniversalTime(),
                Result = resultCode,
                ResultText = ticket.ResultText,
                Success = success,
                DepositedCents = TotalFor(ticket, "deposited"),
                DispensedCents = TotalFor(ticket, "dispensed"),
                // A safe collect moves (nearly) everything the customer put in, including notes the
                // device stacked within the bouncing window the FCC still counts as deposited, so the
                // ticket's section sum can under-count it. The caller passes the amount actually moved;
                // the ticket sum stays the fallback for every other entry.
                CollectedCents = collectedCents ?? TotalFor(ticket, "collected"),
                // The safe-collect breakdown.
                StoredCents = storedCents,
                HeldCents = heldCents,
                DenominationsJson = JsonSerializer.Serialize(denominations),
                EmployeeId = _employee.Id,
                EmployeeName = _employee.Name,
                Host = Properties.App.Default.host
            };

            // The id exists before the save because TransactionLog assigns it at construction. It
            // is handed out only when Add reports success, and a null return is what
            // RecordHandOver later receives if this fails.
            return _repository.Add(log) ? log.Id : null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to record {Operation} transaction log", operation);
            return null;
        }
    }

    /// <summary>
    /// Records the hand-over outcome of a whole-safe collect on its journal row: the cassettes are emptied
    /// (or the collect drained) at the close later, and that close updates the row.
    /// </summary>
    public void RecordHandOver(string? id, string handOver, int? removedCents)
    {
        // id may be null when the original Record failed. It is passed through unchanged.
        try { _repository.UpdateHandOver(id, handOver, removedCents); }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to record the hand-over of transaction log {Id}", id);
        }
    }

    /// <summary>
    /// Sums only sections whose Code matches exactly. Sections with a null code never count,
    /// several matching sections add up, and no match gives 0.
    /// </summary>
    private static int TotalFor(TicketData ticket, string sectionCode)
        => ticket.Sections.Where(s => s.Code == sectionCode).Sum(s => s.TotalCents);
}

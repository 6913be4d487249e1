/*
 * Keeps a local SQLite table of transaction audit rows and serves both the upload queue and the
 * history screen from it. Every public method takes the instance lock and then calls
 * EnsureInitialized. On its first success, that call loads the native provider, creates the
 * folder, table and indexes, adds columns missing from older databases and purges old synced rows;
 * after a failure it returns false until a cooldown passes. Each call then opens its own
 * connection, runs parameterised SQL and disposes the connection. GetUnsynced supplies rows to
 * upload, MarkSynced flags them afterwards, and UpdateHandOver clears the flag again when a row
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace PrideVia.Data;

/// <summary>
/// Local SQLite store of the machine's transaction audit records. Each record carries a
/// synced flag so it can be uploaded and marked synced afterwards.
///
/// Synced records older than 30 days are purged when the store initialises.
/// Failure policy: reads return empty, writes return false, and the failure is logged.
/// A failed initialisation is retried after a cooldown.
/// </summary>
public sealed class TransactionLogRepository
{
    private readonly ILogger<TransactionLogRepository> _logger;
    private readonly string _dbPath;
    /// <summary>
    /// Held by every public method around both the lazy initialisation and the query, so
    /// _initialized, _retryAfterUtc and _initFailures are only read or written under it; the lock
    /// is per instance.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Set only after every setup step succeeded and never reset, so schema setup and the purge run
    /// once per instance lifetime.
    /// </summary>
    private bool _initialized;

    /// <summary>Initialisation is not retried before this time; the cooldown grows by a minute per failure, up to five.</summary>
    private System.DateTime? _retryAfterUtc;
    /// <summary>
    /// Consecutive failed initialisations, reset to zero on success; the cooldown is min(5, count)
    /// minutes, so failures 1, 2 and 3 wait 1, 2 and 3 minutes and the sixth still waits 5.
    /// </summary>
    private int _initFailures;

    /// <summary>Written to PRAGMA user_version.</summary>
    private const int SchemaVersion = 3;

    /// <summary>One-time native provider bootstrap — see EnsureSqliteProvider.</summary>
    private static readonly object _providerLock = new();
    /// <summary>
    /// Static so provider setup happens once per process however many repositories exist; it
    /// becomes true only after Init succeeds or after the explicit provider is set.
    /// </summary>
    private static bool _providerReady;

    /// <summary>
    /// Only stores the logger and the path; no file or database work happens until the first call
    /// reaches EnsureInitialized.
    /// </summary>
    public TransactionLogRepository(ILogger<TransactionLogRepository> logger, string dbPath)
    {
        _logger = logger;
        _dbPath = dbPath;
    }

    public string DatabasePath => _dbPath;

    /// <summary>Persists a log and queues it for sync. Returns false when the store could not be opened or the write failed.</summary>
    public bool Add(TransactionLog log)
    {
        lock (_lock)
        {
            // While the store is unavailable or cooling down, this returns false without writing,
            // and the repository keeps no copy of the log.
            if (!EnsureInitialized()) return false;

            try
            {
                using var connection = OpenConnection();
                using var cmd = connection.CreateCommand();
                // id is the primary key, so inserting an Id that already exists throws, and the
                // catch turns that into false.
                cmd.CommandText = """
INSERT INTO transaction_logs
    (id, operation, timestamp_utc, result, result_text, success,
     deposited_cents, dispensed_cents, collected_cents, denominations_json,
     host, created_at_utc, synced, synced_at_utc, employee_id, employee_name,
     stored_cents, held_cents, removed_cents, hand_over)
VALUES
    (@id, @operation, @timestamp_utc, @result, @result_text, @success,
     @deposited_cents, @dispensed_cents, @collected_cents, @denominations_json,
     @host, @created_at_utc, @synced, @synced_at_utc, @employee_id, @employee_name,
     @stored_cents, @held_cents, @removed_cents, @hand_over);
""";
                cmd.Parameters.AddWithValue("@id", log.Id);
                cmd.Parameters.AddWithValue("@operation", log.Operation);
                // Timestamps are stored as round-trip ISO text in UTC, so plain string comparison
                // in ORDER BY and in the range filters follows chronological order.
                cmd.Parameters.AddWithValue("@timestamp_utc", ToIso(log.TimestampUtc));
                // Nullable strings are bound as DBNull so the NULL columns stay NULL rather than
                // empty text; Map turns them back into null.
                cmd.Parameters.AddWithValue("@result", (object?)log.Result ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@result_text", (object?)log.ResultText ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@success", log.Success ? 1 : 0);
                cmd.Parameters.AddWithValue("@deposited_cents", log.DepositedCents);
                cmd.Parameters.AddWithValue("@dispensed_cents", log.DispensedCents);
                cmd.Parameters.AddWithValue("@collected_cents", log.CollectedCents);
                // DenominationsJson has no DBNull fallback and the column is NOT NULL, so a null
                // value makes the insert fail and Add return false.
                cmd.Parameters.AddWithValue("@denominations_json", log.DenominationsJson);
                cmd.Parameters.AddWithValue("@host", (object?)log.Host ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@created_at_utc", ToIso(log.CreatedAtUtc));
                cmd.Parameters.AddWithValue("@synced", log.Synced ? 1 : 0);
                // A missing SyncedAtUtc is stored as NULL; a present one is normalised to UTC like
                // the other timestamps.
                cmd.Parameters.AddWithValue("@synced_at_utc", log.SyncedAtUtc.HasValue ? ToIso(log.SyncedAtUtc.Value) : DBNull.Value);
                cmd.Parameters.AddWithValue("@employee_id", (object?)log.EmployeeId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@employee_name", (object?)log.EmployeeName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@stored_cents", log.StoredCents);
                cmd.Parameters.AddWithValue("@held_cents", log.HeldCents);
                // NULL and 0 stay distinct here, and Map reads a NULL back as null rather than
                // zero.
                cmd.Parameters.AddWithValue("@removed_cents", log.RemovedCents ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@hand_over", (object?)log.HandOver ?? DBNull.Value);
                cmd.ExecuteNonQuery();

                _logger.LogInformation("Transaction log {Id} ({Operation}) stored", log.Id, log.Operation);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to store transaction log {Id} ({Operation})", log.Id, log.Operation);
                return false;
            }
        }
    }

    /// <summary>
    /// Records the hand-over outcome and removed amount of a transaction. Also clears the
    /// synced flag — the row changed, so it must be uploaded again.
    /// </summary>
    public bool UpdateHandOver(string id, string handOver, int? removedCents)
    {
        lock (_lock)
        {
            if (!EnsureInitialized()) return false;

            try
            {
                using var connection = OpenConnection();
                using var cmd = connection.CreateCommand();
                // Resetting synced puts the changed row back into GetUnsynced's queue, and because
                // the purge only deletes synced rows, the row cannot be purged before it is
                // uploaded again.
                cmd.CommandText = """
UPDATE transaction_logs
SET hand_over = @hand_over, removed_cents = @removed_cents, synced = 0, synced_at_utc = NULL
WHERE id = @id;
""";
                // Any string is accepted; nothing here checks it against the HandOverStates
                // constants.
                cmd.Parameters.AddWithValue("@hand_over", handOver);
                // A null removedCents overwrites any earlier amount with NULL.
                cmd.Parameters.AddWithValue("@removed_cents", (object?)removedCents ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@id", id);
                // False when no row has this id, so an unknown id returns the same value as a
                // failed write, although the info line below is still logged.
                var touched = cmd.ExecuteNonQuery() > 0;
                _logger.LogInformation("Transaction log {Id} hand-over: {HandOver} (removed {Removed})", id, handOver, removedCents);
                return touched;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update the hand-over of transaction log {Id}", id);
                return false;
            }
        }
    }

    /// <summary>Oldest-first unsynced batch for the upload queue. Empty when the store is unavailable.</summary>
    public IReadOnlyList<TransactionLog> GetUnsynced(int limit = 100)
    {
        lock (_lock)
        {
            var result = new List<TransactionLog>();
            // The list exists before the init check, so both the unavailable path and the failing
            // path return an empty list, never null.
            if (!EnsureInitialized()) return result;

            try
            {
                using var connection = OpenConnection();
                using var cmd = connection.CreateCommand();
                // The column list must keep the order of Map's ordinals 0 to 19. Ordering by
                // created_at_utc serves the (synced, created_at_utc) index; with the default limit
                // of 100 and 250 pending rows, three calls with MarkSynced between them return
                // 100, 100 and 50.
                cmd.CommandText = """
SELECT id, operation, timestamp_utc, result, result_text, success,
       deposited_cents, dispensed_cents, collected_cents, denominations_json,
       host, created_at_utc, synced, synced_at_utc, employee_id, employee_name,
       stored_cents, held_cents, removed_cents, hand_over
FROM transaction_logs
WHERE synced = 0
ORDER BY created_at_utc
LIMIT @limit;
""";
                // SQLite treats a negative LIMIT as no limit, while 0 returns no rows.
                cmd.Parameters.AddWithValue("@limit", limit);
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(Map(reader));
                }
            }
            catch (Exception ex)
            {
                // Rows read before a failure stay in the list, so a partly read batch can still be
                // returned.
                _logger.LogError(ex, "Failed to read unsynced transaction logs");
            }

            return result;
        }
    }

    /// <summary>Marks the given rows synced. Returns the number actually updated.</summary>
    public int MarkSynced(IEnumerable<string> ids, DateTime? syncedAtUtc = null)
    {
        lock (_lock)
        {
            if (!EnsureInitialized()) return 0;

            try
            {
                // One stamp is shared by the whole batch and converted to UTC text once.
                var stamp = ToIso(syncedAtUtc ?? DateTime.UtcNow);
                using var connection = OpenConnection();
                // All updates share one transaction; if any update throws, disposing the
                // uncommitted transaction rolls the batch back and the method returns 0.
                using var tx = connection.BeginTransaction();
                using var cmd = connection.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = "UPDATE transaction_logs SET synced = 1, synced_at_utc = @stamp WHERE id = @id;";
                cmd.Parameters.AddWithValue("@stamp", stamp);
                // The command is prepared once and reused; only the id value changes per row.
                var idParam = cmd.Parameters.Add("@id", SqliteType.Text);

                var updated = 0;
                // An empty sequence commits an empty transaction and returns 0.
                foreach (var id in ids)
                {
                    idParam.Value = id;
                    // Unknown ids add 0, and a repeated id adds 1 each time; for example, ids a, a
                    // and a missing x give 2.
                    updated += cmd.ExecuteNonQuery();
                }

                tx.Commit();
                _logger.LogInformation("Marked {Count} transaction logs as synced", updated);
                return updated;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to mark transaction logs as synced");
                return 0;
            }
        }
    }

    /// <summary>
    /// Counts the same rows GetUnsynced pages through, but without a limit; 0 is also returned when
    /// the store is unavailable or the query fails.
    /// </summary>
    public int CountUnsynced()
    {
        lock (_lock)
        {
            if (!EnsureInitialized()) return 0;

            try
            {
                using var connection = OpenConnection();
                using var cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) FROM transaction_logs WHERE synced = 0;";
                // COUNT(*) comes back as a 64-bit integer, so it is converted to int with the
                // invariant culture.
                return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to count unsynced transaction logs");
                return 0;
            }
        }
    }

    /// <summary>
    /// Newest-first history matching the filter (500 rows when no positive limit is given).
    /// Empty when the store is unavailable or the read fails.
    /// </summary>
    public IReadOnlyList<TransactionLog> GetHistory(TransactionHistoryFilter filter)
    {
        lock (_lock)
        {
            var result = new List<TransactionLog>();
            if (!EnsureInitialized()) return result;

            try
            {
                using var connection = OpenConnection();
                using var cmd = connection.CreateCommand();

                // WHERE 1 = 1 lets each optional condition below be appended with a leading AND.
                var sql = new StringBuilder(
                    """
SELECT id, operation, timestamp_utc, result, result_text, success,
       deposited_cents, dispensed_cents, collected_cents, denominations_json,
       host, created_at_utc, synced, synced_at_utc, employee_id, employee_name,
       stored_cents, held_cents, removed_cents, hand_over
FROM transaction_logs
WHERE 1 = 1
""");

                // Both bounds are inclusive and compared as text, so they go through the same
                // ToIso format as the stored timestamps; otherwise a local-time bound would
                // compare against UTC strings.
                if (filter.FromUtc.HasValue)
                {
                    sql.Append(" AND timestamp_utc >= @from");
                    cmd.Parameters.AddWithValue("@from", ToIso(filter.FromUtc.Value));
                }

                if (filter.ToUtc.HasValue)
                {
                    sql.Append(" AND timestamp_utc <= @to");
                    cmd.Parameters.AddWithValue("@to", ToIso(filter.ToUtc.Value));
                }

                // Null, empty or whitespace-only values mean no filter for the operation and the
                // employee id.
                if (!string.IsNullOrWhiteSpace(filter.Operation))
                {
                    sql.Append(" AND operation = @operation");
                    cmd.Parameters.AddWithValue("@operation", filter.Operation);
                }

                if (!string.IsNullOrWhiteSpace(filter.EmployeeId))
                {
                    sql.Append(" AND employee_id = @employee_id");
                    cmd.Parameters.AddWithValue("@employee_id", filter.EmployeeId);
                }

                if (filter.SuccessOnly)
                {
                    sql.Append(" AND success = 1");
                }

                // Newest first by transaction time, unlike the upload queue, which orders by
                // creation time.
                sql.Append(" ORDER BY timestamp_utc DESC LIMIT @limit;");
                // A zero or negative Limit falls back to 500; for example, Limit -1 gives 500 and
                // Limit 20 gives 20.
                cmd.Parameters.AddWithValue("@limit", filter.Limit > 0 ? filter.Limit : 500);
                cmd.CommandText = sql.ToString();

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(Map(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read transaction history");
            }

            return result;
        }
    }

    /// <summary>
    /// Reads by ordinal, so every SELECT must list the twenty columns in this order; each nullable
    /// column is checked with IsDBNull before it is read.
    /// </summary>
    private static TransactionLog Map(SqliteDataReader reader) => new()
    {
        Id = reader.GetString(0),
        Operation = reader.GetString(1),
        TimestampUtc = FromIso(reader.GetString(2)),
        Result = reader.IsDBNull(3) ? null : reader.GetString(3),
        ResultText = reader.IsDBNull(4) ? null : reader.GetString(4),
        Success = reader.GetInt32(5) != 0,
        DepositedCents = reader.GetInt32(6),
        DispensedCents = reader.GetInt32(7),
        CollectedCents = reader.GetInt32(8),
        DenominationsJson = reader.GetString(9),
        Host = reader.IsDBNull(10) ? null : reader.GetString(10),
        CreatedAtUtc = FromIso(reader.GetString(11)),
        Synced = reader.GetInt32(12) != 0,
        SyncedAtUtc = reader.IsDBNull(13) ? null : FromIso(reader.GetString(13)),
        EmployeeId = reader.IsDBNull(14) ? null : reader.GetString(14),
        EmployeeName = reader.IsDBNull(15) ? null : reader.GetString(15),
        StoredCents = reader.GetInt32(16),
        HeldCents = reader.GetInt32(17),
        RemovedCents = reader.IsDBNull(18) ? null : reader.GetInt32(18),
        HandOver = reader.IsDBNull(19) ? null : reader.GetString(19)
    };

    /// <summary>
    /// ToUniversalTime treats an Unspecified value as local time; the "O" format then writes the
    /// trailing Z that FromIso relies on.
    /// </summary>
    private static string ToIso(DateTime value) => value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// RoundtripKind keeps the Z marker, so values come back with Kind Utc instead of being shifted
    /// to local time.
    /// </summary>
    private static DateTime FromIso(string value) => DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

    /// <summary>
    /// Opens a new connection on each call; callers dispose it. ReadWriteCreate creates the file
    /// when it is missing.
    /// </summary>
    private SqliteConnection OpenConnection()
    {
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = _dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate
        };
        var connection = new SqliteConnection(builder.ToString());
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Creates the database + schema on first use and purges old synced rows. Cheap no-op
    /// afterwards. A failure (e.g. an unwritable folder) is logged and retried after a
    /// cooldown rather than on every request.
    /// </summary>
    private bool EnsureInitialized()
    {
        // Runs under the caller's _lock, which keeps two threads of one instance from initialising
        // at the same time.
        if (_initialized) return true;
        // During the cooldown this fails fast without touching the disk.
        if (_retryAfterUtc is { } retryAfter && DateTime.UtcNow < retryAfter) return false;

        try
        {
            EnsureSqliteProvider();
            // A bare file name has no directory part, so no folder is created and the relative
            // path resolves against the working directory.
            var directory = Path.GetDirectoryName(_dbPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using var connection = OpenConnection();

            using var cmd = connection.CreateCommand();
            // The IF NOT EXISTS clauses make this batch a no-op on an existing table. WAL mode is
            // recorded in the database file itself, and user_version is rewritten on every start.
            cmd.CommandText = $"""
PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS transaction_logs (
    id                 TEXT PRIMARY KEY,
    operation          TEXT NOT NULL,
    timestamp_utc      TEXT NOT NULL,
    result             TEXT NULL,
    result_text        TEXT NULL,
    success            INTEGER NOT NULL,
    deposited_cents    INTEGER NOT NULL DEFAULT 0,
    dispensed_cents    INTEGER NOT NULL DEFAULT 0,
    collected_cents    INTEGER NOT NULL DEFAULT 0,
    denominations_json TEXT NOT NULL DEFAULT '[]',
    host               TEXT NULL,
    created_at_utc     TEXT NOT NULL,
    synced             INTEGER NOT NULL DEFAULT 0,
    synced_at_utc      TEXT NULL,
    employee_id        TEXT NULL,
    employee_name      TEXT NULL,
    stored_cents       INTEGER NOT NULL DEFAULT 0,
    held_cents         INTEGER NOT NULL DEFAULT 0,
    removed_cents      INTEGER NULL,
    hand_over          TEXT NULL
);
CREATE INDEX IF NOT EXISTS ix_transaction_logs_synced ON transaction_logs(synced, created_at_utc);
CREATE INDEX IF NOT EXISTS ix_transaction_logs_timestamp ON transaction_logs(timestamp_utc);
PRAGMA user_version = {SchemaVersion};
""";
            cmd.ExecuteNonQuery();

            // Every column this build needs is checked on every start and added when missing,
            // so a database written by an older build loses no history. Added NOT NULL
            // columns need a default.
            EnsureColumn(connection, "employee_id", "TEXT NULL");
            EnsureColumn(connection, "employee_name", "TEXT NULL");
            EnsureColumn(connection, "stored_cents", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumn(connection, "held_cents", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumn(connection, "removed_cents", "INTEGER NULL");
            EnsureColumn(connection, "hand_over", "TEXT NULL");

            // Runs once per successful initialisation, not on a timer. With 30 days of retention,
            // a synced row created 31 days ago is deleted, while an unsynced row of any age is
            // kept.
            using (var purge = connection.CreateCommand())
            {
                purge.CommandText = "DELETE FROM transaction_logs WHERE synced = 1 AND created_at_utc < @cutoff;";
                purge.Parameters.AddWithValue("@cutoff", ToIso(DateTime.UtcNow - SyncedRetention));
                var removed = purge.ExecuteNonQuery();
                if (removed > 0)
                {
                    _logger.LogInformation("Purged {Count} synced transaction logs older than {Days} days", removed, SyncedRetention.TotalDays);
                }
            }

            // Reached only after every step succeeded, so a failure in the column checks or the
            // purge also counts as a failed initialisation and the whole setup is retried later.
            _initialized = true;
            _retryAfterUtc = null;
            _initFailures = 0;
            _logger.LogInformation("Transaction log database ready at {Path}", _dbPath);
            return true;
        }
        catch (Exception ex)
        {
            // The first failure waits 1 minute and the fourth waits 4; from the fifth failure on,
            // each wait is capped at 5 minutes.
            _initFailures++;
            var cooldown = TimeSpan.FromMinutes(Math.Min(5, _initFailures));
            _retryAfterUtc = DateTime.UtcNow + cooldown;
            _logger.LogError(ex, "Transaction log database unavailable at {Path}; retrying after {Cooldown}", _dbPath, cooldown);
            return false;
        }
    }

    /// <summary>
    /// Adds a column when it is missing. SQLite has no ADD COLUMN IF NOT EXISTS, so the
    /// check goes through pragma_table_info first.
    /// </summary>
    private static void EnsureColumn(SqliteConnection connection, string column, string definition)
    {
        // The column name is bound as a parameter here, but the ALTER below has to interpolate it,
        // because SQLite identifiers cannot be parameters.
        using (var check = connection.CreateCommand())
        {
            check.CommandText = "SELECT COUNT(*) FROM pragma_table_info('transaction_logs') WHERE name = @name;";
            check.Parameters.AddWithValue("@name", column);
            if (Convert.ToInt32(check.ExecuteScalar(), CultureInfo.InvariantCulture) > 0) return;
        }

        // column is an internal constant and definition too — never user input.
        using var alter = connection.CreateCommand();
        alter.CommandText = $"ALTER TABLE transaction_logs ADD COLUMN {column} {definition};";
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// Sets up the native SQLite provider once per process. When the bundled initialisation
    /// fails, e_sqlite3.dll is loaded from the application folder or its runtimes folder and
    /// the provider is set explicitly.
    /// </summary>
    private static void EnsureSqliteProvider()
    {
        lock (_providerLock)
        {
            // Checked under the static lock, so concurrent repositories wait for one setup rather
            // than running it twice.
            if (_providerReady) return;

            try
            {
                // Init selects and registers the bundled native library; success ends setup here,
                // and any exception moves on to the explicit load.
                SQLitePCL.Batteries_V2.Init();
                _providerReady = true;
                return;
            }
            catch
            {
                // Fall through to the explicit load below.
            }

            // Falls back to the application base directory when the assembly location yields no
            // directory.
            var dir = Path.GetDirectoryName(typeof(TransactionLogRepository).Assembly.Location)
                      ?? AppContext.BaseDirectory;
            // Only the Windows runtime folder names are tried, and the first candidate that exists
            // is the one loaded.
            var arch = Environment.Is64BitProcess ? "win-x64" : "win-x86";
            string[] candidates =
            [
                Path.Combine(dir, "e_sqlite3.dll"),
                Path.Combine(dir, "runtimes", arch, "native", "e_sqlite3.dll")
            ];

            // If neither file exists, the loop loads nothing and SetProvider below still runs.
            foreach (var candidate in candidates)
            {
                if (!File.Exists(candidate)) continue;
                // Load throws on a file it cannot load; _providerReady then stays false, and
                // EnsureInitialized's catch starts a cooldown.
                System.Runtime.InteropServices.NativeLibrary.Load(candidate);
                break;
            }

            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
            _providerReady = true;
        }
    }

    /// <summary>Synced rows are kept this long, then purged.</summary>
    private static readonly TimeSpan SyncedRetention = TimeSpan.FromDays(30);
}

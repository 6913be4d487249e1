/*
 * Shows stored transaction logs filtered by date, operation, employee and outcome, and prints them
 * as a listing or a report. `TransactionHistoryRow` turns one log into display strings, including
 * a per-section breakdown of denominations parsed from JSON. The view model builds a filter from
 * its bound fields and queries the repository on a worker thread. It then fills `Rows` and a
 * totals summary. It also keeps the loaded logs and a heading made from the filter at that moment,
 * so printing matches what is on screen even after the filter fields are edited. `IsBusy` blocks a
 * load and a print from overlapping. Messages reach the view through events posted to the
 * dispatcher captured at construction.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Threading;
using PrideVia.Data;
using PrideVia.Printing;
using PrideVia.Properties;
using Microsoft.Extensions.Logging;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>One labelled detail line shown in the row drill-down.</summary>
public sealed record TransactionHistoryDetail(string Label, string Value);

/// <summary>One row of the listing, pre-formatted for display.</summary>
public sealed class TransactionHistoryRow
{
    public TransactionHistoryRow(TransactionLog log)
    {
        // The stored UTC time is shown in the machine's local time, always day-first whatever the
        // culture.
        Timestamp = log.TimestampUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
        Operation = TransactionDisplay.OperationLabel(log.Operation);
        Employee = TransactionDisplay.EmployeeLabel(log.EmployeeId, log.EmployeeName);
        // Zero amounts become empty strings, so those cells stay blank.
        Deposited = Money(log.DepositedCents);
        Dispensed = Money(log.DispensedCents);
        Collected = Money(log.CollectedCents);
        IsSuccess = log.Success;
        // A failure shows the result text, else the raw result code, else a generic failure label.
        // A success shows the result text or a generic success label.
        Result = !log.Success
            ? log.ResultText ?? log.Result ?? LocalizedText.Get(nameof(Resources.HistoryFailure), "Erro")
            : log.ResultText ?? LocalizedText.Get(nameof(Resources.HistorySuccess), "OK");
        // The formatter turns cents into currency through decimal division, so 1250 cents formats
        // as 12.50.
        Details = TransactionDisplay.SafeDetails(log, cents => LocalizedText.FormatCurrency(cents / 100m))
            .Select(detail => new TransactionHistoryDetail(detail.Detail, detail.Amount))
            .ToList();
        DenominationLines = BuildDenominationLines(log);
    }

    public string Timestamp { get; }
    public string Operation { get; }
    public string Employee { get; }
    public string Deposited { get; }
    public string Dispensed { get; }
    public string Collected { get; }
    public string Result { get; }
    public bool IsSuccess { get; }

    /// <summary>The structured detail fields, in display order.</summary>
    public IReadOnlyList<TransactionHistoryDetail> Details { get; }

    /// <summary>Per-safe denomination breakdown lines, already localized.</summary>
    public IReadOnlyList<string> DenominationLines { get; }

    private static string Money(int cents) => cents == 0 ? string.Empty : LocalizedText.FormatCurrency(cents / 100m);

    /// <summary>
    /// Builds one line per section, in the order each section first appears in the JSON. Within a
    /// line, entries run from highest value to lowest. For example, deposited entries {500 × 2,
    /// 2000 × 1} give the deposited label followed by "20.00 × 1, 5.00 × 2" in the current currency
    /// format. Malformed JSON gives no lines instead of failing the whole row.
    /// </summary>
    private static IReadOnlyList<string> BuildDenominationLines(TransactionLog log)
    {
        List<DenominationEntry>? entries;
        try
        {
            entries = JsonSerializer.Deserialize<List<DenominationEntry>>(log.DenominationsJson);
        }
        catch (JsonException)
        {
            return Array.Empty<string>();
        }

        // JSON of `null` deserializes to a null list, which is treated the same as an empty one.
        if (entries is null || entries.Count == 0)
            return Array.Empty<string>();

        return entries
            .GroupBy(entry => entry.Section)
            .Select(section => $"{SectionLabel(section.Key, log)}: "
                + string.Join(", ", section.OrderByDescending(entry => entry.Value)
                    .Select(entry => $"{LocalizedText.FormatCurrency(entry.Value / 100m)} × {entry.Pieces}")))
            .ToList();
    }

    /// <summary>
    /// The guarded "collected" case has to come before the plain one. When held cents are positive,
    /// collected money is labelled as moved; otherwise it is labelled as collected. Unknown section
    /// names are shown as they are.
    /// </summary>
    private static string SectionLabel(string section, TransactionLog log) => section switch
    {
        "deposited" => LocalizedText.Get(nameof(Resources.TicketDeposited), "Depositado"),
        "dispensed" => LocalizedText.Get(nameof(Resources.TicketDispensed), "Dispensado"),
        "collected" when log.HeldCents > 0 => LocalizedText.Get(nameof(Resources.HistoryDetailMoved), "Movido"),
        "collected" => LocalizedText.Get(nameof(Resources.TicketCollected), "Recolhido"),
        "stored" => LocalizedText.Get(nameof(Resources.HistoryDetailInSafes), "Nos cofres"),
        _ => section,
    };
}

/// <summary>ViewModel for the transaction history window: filters, listing and document printing.</summary>
public sealed class TransactionHistoryViewModel : ViewModelBase
{
    /// <summary>
    /// Sent as the filter's row limit, so a load never brings back more than this many logs.
    /// </summary>
    private const int MaxRows = 1000;

    private readonly TransactionLogRepository _repository;
    private readonly TransactionReportPrinter _reportPrinter;
    private readonly ILogger _logger;
    /// <summary>
    /// Captured on the thread that constructs the view model. Error and info events are later
    /// posted to this dispatcher.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    // Parallel to Operations: null = no operation filter.
    private readonly List<string?> _operationCodes = new();
    /// <summary>
    /// Holds the logs from the last load that succeeded. Printing always uses these, not the
    /// current filter fields.
    /// </summary>
    private IReadOnlyList<TransactionLog> _loaded = Array.Empty<TransactionLog>();
    /// <summary>
    /// The heading of the filter that loaded <see cref="_loaded"/>, printed with those rows.
    /// </summary>
    private IReadOnlyList<string> _loadedHeading = Array.Empty<string>();

    /// <summary>
    /// Both bounds start at today, so the first load shows only today's transactions.
    /// </summary>
    private DateTime? _fromDate = DateTime.Today;
    private DateTime? _toDate = DateTime.Today;
    private int _operationIndex;
    private string _employeeFilter = string.Empty;
    private bool _successOnly;
    private string _summary = string.Empty;
    private bool _isBusy;
    private TransactionHistoryRow? _selectedRow;

    public TransactionHistoryViewModel(
        TransactionLogRepository repository,
        TransactionReportPrinter reportPrinter,
        ILogger logger)
    {
        _repository = repository;
        _reportPrinter = reportPrinter;
        _logger = logger;

        // Index 0 is the "all" entry and maps to a null code. Each later label sits at the same
        // index as its operation code, which is how `OperationIndex` is translated into a filter.
        var operations = new List<string> { LocalizedText.Get(nameof(Resources.HistoryAll), "Todas") };
        _operationCodes.Add(null);
        foreach (var code in TransactionDisplay.AllOperations)
        {
            operations.Add(TransactionDisplay.OperationLabel(code));
            _operationCodes.Add(code);
        }

        Operations = operations;
    }

    public event EventHandler<string>? ErrorOccurred;

    public event EventHandler<string>? InfoOccurred;

    public event EventHandler? CloseRequested;

    public ObservableCollection<TransactionHistoryRow> Rows { get; } = new();

    public IReadOnlyList<string> Operations { get; }

    public string Title => LocalizedText.Get(nameof(Resources.HistoryTitle), "Histórico de transações");
    public string FromText => LocalizedText.Get(nameof(Resources.HistoryFrom), "De");
    public string ToText => LocalizedText.Get(nameof(Resources.HistoryTo), "Até");
    public string OperationText => LocalizedText.Get(nameof(Resources.HistoryOperation), "Operação");
    public string EmployeeText => LocalizedText.Get(nameof(Resources.HistoryEmployee), "Empregado");
    public string SuccessOnlyText => LocalizedText.Get(nameof(Resources.HistorySuccessOnly), "Apenas com sucesso");
    public string FilterText => LocalizedText.Get(nameof(Resources.HistoryFilter), "Filtrar");
    public string PrintListText => LocalizedText.Get(nameof(Resources.HistoryPrintList), "Imprimir listagem");
    public string PrintReportText => LocalizedText.Get(nameof(Resources.HistoryPrintReport), "Imprimir relatório");
    public string CloseText => LocalizedText.Get(nameof(Resources.HistoryClose), "Fechar");

    public string ColDateText => LocalizedText.Get(nameof(Resources.HistoryColDate), "Data");
    public string ColOperationText => LocalizedText.Get(nameof(Resources.HistoryColOperation), "Operação");
    public string ColEmployeeText => LocalizedText.Get(nameof(Resources.HistoryColEmployee), "Empregado");
    public string ColDepositedText => LocalizedText.Get(nameof(Resources.TicketDeposited), "Depositado");
    public string ColDispensedText => LocalizedText.Get(nameof(Resources.TicketDispensed), "Dispensado");
    public string ColCollectedText => LocalizedText.Get(nameof(Resources.TicketCollected), "Recolhido");
    public string ColResultText => LocalizedText.Get(nameof(Resources.HistoryColResult), "Resultado");

    public DateTime? FromDate
    {
        get => _fromDate;
        set => SetProperty(ref _fromDate, value);
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set => SetProperty(ref _toDate, value);
    }

    public int OperationIndex
    {
        get => _operationIndex;
        set => SetProperty(ref _operationIndex, value);
    }

    public string EmployeeFilter
    {
        get => _employeeFilter;
        set => SetProperty(ref _employeeFilter, value);
    }

    public bool SuccessOnly
    {
        get => _successOnly;
        set => SetProperty(ref _successOnly, value);
    }

    public string Summary
    {
        get => _summary;
        private set => SetProperty(ref _summary, value);
    }

    public TransactionHistoryRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            // `HasDetail` depends on the selection, so it is re-announced only when the selection
            // actually changed.
            if (SetProperty(ref _selectedRow, value))
                OnPropertyChanged(nameof(HasDetail));
        }
    }

    /// <summary>True when the selected row has a drill-down to show.</summary>
    public bool HasDetail => _selectedRow is { } row && (row.Details.Count > 0 || row.DenominationLines.Count > 0);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // `CanInteract` is derived from `IsBusy` and has to be re-announced with it.
            if (SetProperty(ref _isBusy, value))
                OnPropertyChanged(nameof(CanInteract));
        }
    }

    public bool CanInteract => !IsBusy;

    /// <summary>Loads the listing without blocking the UI.</summary>
    public Task StartAsync() => RefreshAsync();

    public async Task RefreshAsync()
    {
        // A refresh requested while loading or printing is dropped, not queued.
        if (IsBusy)
            return;

        IsBusy = true;
        try
        {
            // The filter and the heading are both taken before the await, so they describe the
            // same query even if the user edits fields during the load.
            var filter = BuildFilter();
            var heading = BuildHeadingLines();
            var items = await Task.Run(() => _repository.GetHistory(filter));
            // These fields are replaced only after the query succeeds. If it fails, the previous
            // rows and the previous print data stay in place.
            _loaded = items;
            _loadedHeading = heading;

            Rows.Clear();
            foreach (var item in items)
                Rows.Add(new TransactionHistoryRow(item));

            // `BuildSummary` also runs inside the try, so a failure while totalling is reported
            // like a load error.
            Summary = BuildSummary(items);
            _logger.LogInformation("Transaction history loaded: {Count} rows", items.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load transaction history");
            RaiseError(ex.Message);
        }
        finally
        {
            // Runs on both success and failure, so the window is never left disabled.
            IsBusy = false;
        }
    }

    public Task PrintListingAsync() => PrintAsync(
        LocalizedText.Get(nameof(Resources.ReportListingTitle), "Listagem de transações"),
        (title, heading, items) => _reportPrinter.PrintListing(title, heading, items));

    public Task PrintReportAsync() => PrintAsync(
        LocalizedText.Get(nameof(Resources.ReportSummaryTitle), "Relatório de transações"),
        (title, heading, items) => _reportPrinter.PrintReport(title, heading, items));

    public void Close()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Checks, in order, that nothing is running, that printing is enabled and that something is
    /// loaded; each failed check reports its own message. The print delegate runs on a worker
    /// thread, and its boolean result picks the success or failure message.
    /// </summary>
    private async Task PrintAsync(
        string title,
        Func<string, IReadOnlyList<string>, IReadOnlyList<TransactionLog>, bool> print)
    {
        if (IsBusy)
            return;

        if (!_reportPrinter.Enabled)
        {
            RaiseError(LocalizedText.Get(nameof(Resources.HistoryPrintDisabled), "Impressão de talões desativada nas definições."));
            return;
        }

        if (_loaded.Count == 0)
        {
            RaiseError(LocalizedText.Get(nameof(Resources.ReportNoData), "Sem transações."));
            return;
        }

        IsBusy = true;
        try
        {
            // Copied into locals so the worker thread prints exactly the logs and heading that
            // were current when printing started.
            var heading = _loadedHeading;
            var items = _loaded;
            var ok = await Task.Run(() => print(title, heading, items));
            if (ok)
                RaiseInfo(LocalizedText.Get(nameof(Resources.HistoryPrintOk), "Documento enviado para a impressora."));
            else
                RaiseError(LocalizedText.Get(nameof(Resources.HistoryPrintFailed), "Falha ao imprimir o documento."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to print transaction document");
            RaiseError(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Dates are read as local days. If both dates are 5 March, the range runs from 00:00:00 to
    /// 23:59:59.9999999 local time, and both ends are converted to UTC. A null date stays null.
    /// </summary>
    private TransactionHistoryFilter BuildFilter() => new()
    {
        // Inclusive local-day bounds, converted to UTC for the stored column.
        FromUtc = _fromDate?.Date.ToUniversalTime(),
        ToUtc = _toDate?.Date.AddDays(1).AddTicks(-1).ToUniversalTime(),
        Operation = SelectedOperationCode,
        EmployeeId = string.IsNullOrWhiteSpace(_employeeFilter) ? null : _employeeFilter.Trim(),
        SuccessOnly = _successOnly,
        Limit = MaxRows,
    };

    /// <summary>
    /// An index outside the list, such as -1 when nothing is selected, means no operation filter.
    /// </summary>
    private string? SelectedOperationCode =>
        _operationIndex >= 0 && _operationIndex < _operationCodes.Count ? _operationCodes[_operationIndex] : null;

    /// <summary>
    /// Built from the filter fields as they are when the listing is loaded.
    /// </summary>
    private IReadOnlyList<string> BuildHeadingLines()
    {
        var lines = new List<string>
        {
            $"{LocalizedText.Get(nameof(Resources.ReportPeriod), "Período")}: {PeriodText()}",
            $"{LocalizedText.Get(nameof(Resources.HistoryOperation), "Operação")}: "
                + (SelectedOperationCode is { } code
                    ? TransactionDisplay.OperationLabel(code)
                    : LocalizedText.Get(nameof(Resources.HistoryAll), "Todas")),
        };
        // The employee line appears only when an employee filter is set.
        if (!string.IsNullOrWhiteSpace(_employeeFilter))
            lines.Add($"{LocalizedText.Get(nameof(Resources.HistoryEmployee), "Empregado")}: {_employeeFilter.Trim()}");

        return lines;
    }

    /// <summary>
    /// A missing date is shown as an ellipsis in the printed period.
    /// </summary>
    private string PeriodText() => $"{_fromDate?.ToString("dd/MM/yyyy") ?? "…"} - {_toDate?.ToString("dd/MM/yyyy") ?? "…"}";

    /// <summary>
    /// Totals are summed as integer cents. Deposits of 1000, 0 and 250 give 3 transactions and a
    /// deposited total of 12.50. A total of zero is left out of the summary.
    /// </summary>
    private string BuildSummary(IReadOnlyList<TransactionLog> items)
    {
        var count = string.Format(LocalizedText.Get(nameof(Resources.HistorySummaryCount), "{0} transações"), items.Count);
        var deposited = items.Sum(i => i.DepositedCents);
        var dispensed = items.Sum(i => i.DispensedCents);
        var collected = items.Sum(i => i.CollectedCents);

        var parts = new List<string> { count };
        if (deposited != 0)
            parts.Add($"{LocalizedText.Get(nameof(Resources.TicketDeposited), "Depositado")}: {LocalizedText.FormatCurrency(deposited / 100m)}");
        if (dispensed != 0)
            parts.Add($"{LocalizedText.Get(nameof(Resources.TicketDispensed), "Dispensado")}: {LocalizedText.FormatCurrency(dispensed / 100m)}");
        if (collected != 0)
            parts.Add($"{LocalizedText.Get(nameof(Resources.TicketCollected), "Recolhido")}: {LocalizedText.FormatCurrency(collected / 100m)}");

        return string.Join("   •   ", parts);
    }

    /// <summary>
    /// `BeginInvoke` queues the handler instead of calling it directly, so it runs later on the
    /// captured dispatcher even when raised from that same thread.
    /// </summary>
    private void RaiseError(string message) => _dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, message));

    private void RaiseInfo(string message) => _dispatcher.BeginInvoke(() => InfoOccurred?.Invoke(this, message));
}

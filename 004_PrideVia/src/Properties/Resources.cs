/*
 * Exposes the back office's strings from the embedded resource PrideVia.Properties.Resources, one
 * property per key. Each property looks its key up again on every read, in Language.Culture. A
 * change of culture therefore shows on the next read without recreating anything. ResourceManager
 * falls back through parent cultures to the neutral resources. When Language.Culture is null, it
 * uses the thread's current UI culture.
 */
namespace PrideVia.Properties;

/// <summary>The WPF back office's texts (Resources.resx): the names its code takes with nameof.</summary>
internal static class Resources
{
    /// <summary>
    /// Created once per process. The name must match the embedded .resources name in this assembly,
    /// or lookups throw MissingManifestResourceException.
    /// </summary>
    internal static System.Resources.ResourceManager ResourceManager { get; } = new("PrideVia.Properties.Resources", typeof(Resources).Assembly);

    /// <summary>
    /// nameof keeps each key equal to its property name. Renaming a property changes the key it
    /// looks up, so the resx entry must be renamed with it. The ! only silences the nullable
    /// warning: a key missing from every culture still returns null at run time.
    /// </summary>
    internal static string HistoryAll => ResourceManager.GetString(nameof(HistoryAll), Language.Culture)!;
    internal static string HistoryClose => ResourceManager.GetString(nameof(HistoryClose), Language.Culture)!;
    internal static string HistoryColDate => ResourceManager.GetString(nameof(HistoryColDate), Language.Culture)!;
    internal static string HistoryColEmployee => ResourceManager.GetString(nameof(HistoryColEmployee), Language.Culture)!;
    internal static string HistoryColOperation => ResourceManager.GetString(nameof(HistoryColOperation), Language.Culture)!;
    internal static string HistoryColResult => ResourceManager.GetString(nameof(HistoryColResult), Language.Culture)!;
    internal static string HistoryDetailInSafes => ResourceManager.GetString(nameof(HistoryDetailInSafes), Language.Culture)!;
    internal static string HistoryDetailMoved => ResourceManager.GetString(nameof(HistoryDetailMoved), Language.Culture)!;
    internal static string HistoryEmployee => ResourceManager.GetString(nameof(HistoryEmployee), Language.Culture)!;
    internal static string HistoryFailure => ResourceManager.GetString(nameof(HistoryFailure), Language.Culture)!;
    internal static string HistoryFilter => ResourceManager.GetString(nameof(HistoryFilter), Language.Culture)!;
    internal static string HistoryFrom => ResourceManager.GetString(nameof(HistoryFrom), Language.Culture)!;
    internal static string HistoryOperation => ResourceManager.GetString(nameof(HistoryOperation), Language.Culture)!;
    /// <summary>
    /// Each property costs a dictionary lookup per read. Callers that format many rows can read a
    /// property once into a local variable.
    /// </summary>
    internal static string HistoryPrintDisabled => ResourceManager.GetString(nameof(HistoryPrintDisabled), Language.Culture)!;
    internal static string HistoryPrintFailed => ResourceManager.GetString(nameof(HistoryPrintFailed), Language.Culture)!;
    internal static string HistoryPrintList => ResourceManager.GetString(nameof(HistoryPrintList), Language.Culture)!;
    internal static string HistoryPrintOk => ResourceManager.GetString(nameof(HistoryPrintOk), Language.Culture)!;
    internal static string HistoryPrintReport => ResourceManager.GetString(nameof(HistoryPrintReport), Language.Culture)!;
    internal static string HistorySuccess => ResourceManager.GetString(nameof(HistorySuccess), Language.Culture)!;
    internal static string HistorySuccessOnly => ResourceManager.GetString(nameof(HistorySuccessOnly), Language.Culture)!;
    internal static string HistorySummaryCount => ResourceManager.GetString(nameof(HistorySummaryCount), Language.Culture)!;
    internal static string HistoryTitle => ResourceManager.GetString(nameof(HistoryTitle), Language.Culture)!;
    internal static string HistoryTo => ResourceManager.GetString(nameof(HistoryTo), Language.Culture)!;
    /// <summary>
    /// LocalizedText reaches these same keys by string, tries them here first, then falls back
    /// elsewhere. A key used there must be spelled exactly as it is here.
    /// </summary>
    internal static string ReportListingTitle => ResourceManager.GetString(nameof(ReportListingTitle), Language.Culture)!;
    internal static string ReportNoData => ResourceManager.GetString(nameof(ReportNoData), Language.Culture)!;
    internal static string ReportPeriod => ResourceManager.GetString(nameof(ReportPeriod), Language.Culture)!;
    internal static string ReportSummaryTitle => ResourceManager.GetString(nameof(ReportSummaryTitle), Language.Culture)!;
    internal static string SettingsPrintTickets => ResourceManager.GetString(nameof(SettingsPrintTickets), Language.Culture)!;
    internal static string SettingsPrinter => ResourceManager.GetString(nameof(SettingsPrinter), Language.Culture)!;
    internal static string TicketCollected => ResourceManager.GetString(nameof(TicketCollected), Language.Culture)!;
    internal static string TicketDeposited => ResourceManager.GetString(nameof(TicketDeposited), Language.Culture)!;
    internal static string TicketDispensed => ResourceManager.GetString(nameof(TicketDispensed), Language.Culture)!;
    /// <summary>
    /// These properties are internal, so code outside this assembly reads the texts only through
    /// LocalizedText.
    /// </summary>
    internal static string WpfAccept => ResourceManager.GetString(nameof(WpfAccept), Language.Culture)!;
    internal static string WpfCancel => ResourceManager.GetString(nameof(WpfCancel), Language.Culture)!;
    internal static string WpfIpAddress => ResourceManager.GetString(nameof(WpfIpAddress), Language.Culture)!;
    internal static string WpfProtocol => ResourceManager.GetString(nameof(WpfProtocol), Language.Culture)!;
    internal static string WpfSettings => ResourceManager.GetString(nameof(WpfSettings), Language.Culture)!;
    internal static string WpfShowFullscreen => ResourceManager.GetString(nameof(WpfShowFullscreen), Language.Culture)!;
}

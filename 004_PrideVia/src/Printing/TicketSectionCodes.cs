namespace PrideVia.Printing;

/// <summary>
/// Ticket section markers.
/// </summary>
public static class TicketSectionCodes
{
    /// <summary>Deposited notes section marker.</summary>
    public const string Deposited = "deposited";

    /// <summary>Dispensed notes section marker.</summary>
    public const string Dispensed = "dispensed";

    /// <summary>Collected notes section marker.</summary>
    public const string Collected = "collected";

    /// <summary>Stored notes section marker.</summary>
    public const string Stored = "stored";
}

namespace PrideVia.Data;

/// <summary>
/// Transaction operation codes.
/// </summary>
public static class TransactionOperations
{
    /// <summary>Payment operation code.</summary>
    public const string Payment = "Payment";

    /// <summary>Deposit operation code.</summary>
    public const string Deposit = "Deposit";

    /// <summary>Dispense operation code.</summary>
    public const string Dispense = "Dispense";

    /// <summary>Exchange operation code.</summary>
    public const string Exchange = "Exchange";

    /// <summary>Cash-in operation code.</summary>
    public const string CashIn = "CashIn";

    /// <summary>Cash-out operation code.</summary>
    public const string CashOut = "CashOut";

    /// <summary>Replenishment operation code.</summary>
    public const string Replenishment = "Replenishment";

    /// <summary>Collect operation code.</summary>
    public const string Collect = "Collect";
}

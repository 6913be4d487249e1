namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>The payment operations.</summary>
public enum PaymentOperationKind
{
    /// <summary>Deposit.</summary>
    Deposit,

    /// <summary>Dispense.</summary>
    Dispense
}

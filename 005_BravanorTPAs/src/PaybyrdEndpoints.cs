/// <summary>
/// Paybyrd payment and refund paths under v1.0, with no leading slash.
/// </summary>
public static class PaybyrdEndpoints
{
    public const string PaymentEndpoint = "v1.0/paybyrd/payment";
    public const string RefundEndpoint = "v1.0/paybyrd/refund";
}

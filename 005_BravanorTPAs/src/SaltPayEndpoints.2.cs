/// <summary>
/// SaltPay payment, refund and status paths, each beginning with a slash.
/// </summary>
public static class SaltPayEndpoints
{
    public const string PaymentEndpoint = "/saltpay/payment";
    public const string RefundEndpoint = "/saltpay/refund";
    public const string StatusEndpoint = "/saltpay/status";
}

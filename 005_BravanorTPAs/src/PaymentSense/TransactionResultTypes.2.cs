/*
 * Final transaction result strings, each equal to its name; SUCCESSFUL, CANCELLED and TIMED_OUT
 * also appear among the terminal notifications.
 */
namespace Bravanor.TPAs.PaymentSense;

public static class TransactionResultTypes
{
    public const string SUCCESSFUL = "SUCCESSFUL";
    public const string DECLINED = "DECLINED";
    public const string VOID = "VOID";
    public const string UNSUCCESSFUL = "UNSUCCESSFUL";
    public const string CANCELLED = "CANCELLED";
    public const string TIMED_OUT = "TIMED_OUT";
}

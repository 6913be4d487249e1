/*
 * String constants for notifications a terminal can report during a transaction. They run from
 * availability and connection, through card, PIN and signature steps, to finished, approved,
 * timed-out or cancelled outcomes. Each value equals its constant's name.
 */
namespace Bravanor.TPAs.PaymentSense;

public static class TerminalNotifications
{
    public const string AVAILABLE = "AVAILABLE";
    public const string BUSY = "BUSY";
    public const string TRANSACTION_FINISHED = "TRANSACTION_FINISHED";
    public const string SIGNATURE_VERIFICATION = "SIGNATURE_VERIFICATION";
    public const string SUCCESSFUL = "SUCCESSFUL";
    public const string REPLACE_PAPER = "REPLACE_PAPER";
    public const string TRANSACTION_STARTED = "TRANSACTION_STARTED";
    public const string PRESENT_CARD = "PRESENT_CARD";
    public const string PLEASE_WAIT = "PLEASE_WAIT";
    public const string PIN_ENTRY = "PIN_ENTRY";
    public const string CONNECTING = "CONNECTING";
    public const string CONNECTION_MADE = "CONNECTION_MADE";
    public const string APPROVED = "APPROVED";
    public const string TIMED_OUT = "TIMED_OUT";
    public const string REPORT_FINISHED = "REPORT_FINISHED";
    public const string CANCELLED = "CANCELLED";
}

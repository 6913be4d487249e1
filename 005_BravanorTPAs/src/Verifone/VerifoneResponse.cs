/*
 * Holds the fields read from Verifone terminal replies, one class per kind of reply. Every field
 * is a nullable string, so codes, amounts, dates and receipt text keep the exact characters the
 * terminal sent. No parsing happens here; some other step splits a reply and fills these
 * properties. Success, where present, is a plain settable flag and is not computed from
 * ResponseCode.
 */
namespace Bravanor.TPAs.Verifone;

/// <summary>
/// Smallest reply, with only the command and response codes.
/// </summary>
public class BasicResponse
{
    public string? CommandCode { get; set; }
    public string? ResponseCode { get; set; }
}

/// <summary>
/// Pairs a close receipt and an open receipt under one Success flag, with a message for the
/// operator.
/// </summary>
public class CloseOpenResponse
{
    public bool Success { get; set; }
    public string? CloseReceipt { get; set; }
    public string? OpenReceipt { get; set; }
    public string? OperatorMessage { get; set; }
}

/// <summary>
/// Payment reply; each receipt's size is kept as text next to its data, and the error data has its
/// own size field as well.
/// </summary>
public class PaymentResponse
{
    public bool Success { get; set; }
    public string? CommandCode { get; set; }
    public string? ResponseCode { get; set; }
    public string? SequenceNumber { get; set; }
    public string? TransactionDate { get; set; }
    public string? PosIdentification { get; set; }
    public string? PeriodNumber { get; set; }
    public string? TransactionNumber { get; set; }
    public string? MessageNumber { get; set; }
    public string? MaskedPAN { get; set; }
    public string? TransactionTime { get; set; }
    public string? Amount { get; set; }
    public string? MesssageCode { get; set; }
    public string? AuthResponseCode { get; set; }
    public string? LorderioResponseCode { get; set; }
    public string? SANAuth { get; set; }
    public string? PrivateLabelCode { get; set; }
    public string? EntryMode { get; set; }
    public string? ReceiptFormat { get; set; }
    public string? TextMerchant { get; set; }
    public string? ReceiptSizeMerchant { get; set; }
    public string? ReceiptDataMerchant { get; set; }
    public string? ReceiptSizeCustomer { get; set; }
    public string? ReceiptDataCustomer { get; set; }
    public string? DataSizeError { get; set; }
    public string? DataError { get; set; }
    public string? PrinterText { get; set; }
}

/// <summary>
/// Period reply, including merchant totals with the sign stored separately from the amount.
/// </summary>
public class PeriodResponse
{
    public bool Success { get; set; }
    public string? CommandCode { get; set; }
    public string? ResponseCode { get; set; }
    public string? TransactionDate { get; set; }
    public string? PosIdentification { get; set; }
    public string? PeriodNumber { get; set; }
    public string? TransactionNumber { get; set; }
    public string? MessageNumber { get; set; }
    public string? EstatePeriod { get; set; }
    public string? NewSoftware { get; set; }
    public string? TransactionTime { get; set; }
    public string? MessageCode { get; set; }
    public string? MerchantAccount { get; set; }
    public string? TotalMerchAmountSignal { get; set; }
    public string? TotalMerchAmount { get; set; }
    public string? LorderioResponseCode { get; set; }
    public string? ReceiptDataSize { get; set; }
    public string? ReceiptData { get; set; }
}

/// <summary>
/// Refund reply; it has the payment reply's card, amount, receipt and error fields but no
/// authorization or message codes.
/// </summary>
public class RefundResponse
{
    public bool Success { get; set; }
    public string? CommandCode { get; set; }
    public string? ResponseCode { get; set; }
    public string? SequenceNumber { get; set; }
    public string? PosIdentification { get; set; }
    public string? PeriodNumber { get; set; }
    public string? TransactionNumber { get; set; }
    public string? MaskedPAN { get; set; }
    public string? TransactionDate { get; set; }
    public string? TransactionTime { get; set; }
    public string? Amount { get; set; }
    public string? EntryMode { get; set; }
    public string? ReceiptSizeMerchant { get; set; }
    public string? ReceiptDataMerchant { get; set; }
    public string? ReceiptSizeCustomer { get; set; }
    public string? ReceiptDataCustomer { get; set; }
    public string? DataSizeError { get; set; }
    public string? DataError { get; set; }
}

/// <summary>
/// Status reply with no Success flag, so any outcome has to be read from its codes and states.
/// </summary>
public class StatusResponse
{
    public string? CommandCode { get; set; }
    public string? ResponseCode { get; set; }
    public string? OpenStatus { get; set; }
    public string? POSID { get; set; }
    public string? PeriodNumber { get; set; }
    public string? PeriodState { get; set; }
    
}

/// <summary>
/// Supervisor reply, reporting an error condition and the command owner along with the command
/// code.
/// </summary>
public class SupervisorResponse
{
    public string? ErrorCondition { get; set; }
    public string? CommandOwner { get; set; }
    public string? CommandCode { get; set; }
}

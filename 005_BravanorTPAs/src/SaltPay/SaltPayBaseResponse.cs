/*
 * Holds the shapes that SaltPay gateway replies are read into. Each call has an envelope whose
 * Response extends SaltPayBaseResponse with a status code, a message and a completion flag. That
 * Response also carries a Content object holding the gateway's own fields under the names in the
 * JsonProperty attributes. Payment content nests SaltPayPaymentResponseContentService and its
 * requested amount, while status content nests the Paybyrd service shape. Timestamps and most ids
 * stay strings, so no date parsing or format checking happens here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bravanor.TPAs.Paybyrd;

namespace Bravanor.TPAs.SaltPay;

/// <summary>
/// These properties have no JsonProperty attributes, so Newtonsoft.Json matches them by property
/// name; its default matching ignores case, so either statusCode or StatusCode fills StatusCode.
/// </summary>
public class SaltPayBaseResponse
{
    public int StatusCode { get; set; }
    public string StatusMessage { get; set; }
    public bool OperationCompleted { get; set; }
}

/// <summary>
/// Wraps the status reply one level deep, so callers reach the content through
/// Envelope.Response.Content; either level is null when the JSON lacks that key.
/// </summary>
public class SaltPayStatusResponseEnvelope
{
    public SaltPayStatusResponse Response { get; set; }
}

public class SaltPayStatusResponse : SaltPayBaseResponse
{
    public SaltPayStatusResponseContent Content { get; set; }
}

public class SaltPayStatusResponseContent
{
    [JsonProperty("zs_client_id")]
    public string ZsClientId { get; set; }
    [JsonProperty("zs_transaction_id")]
    public string ZsTransactionId { get; set; }
    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("created_at")]
    public string CreatedAt { get; set; }
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }
    [JsonProperty("errors")]
    public string[] Errors { get; set; }
    [JsonProperty("service_id")]
    public string ServiceId { get; set; }
    /// <summary>
    /// Uses the Paybyrd service shape, which is why this file imports Bravanor.TPAs.Paybyrd.
    /// </summary>
    [JsonProperty("service_response")]
    public PaybyrdStatusResponseContentService ServiceResponse { get; set; }
    [JsonProperty("service_response_type")]
    public string ServiceResponseType { get; set; }
}

/// <summary>
/// Amount and Tip are decimals, so a JSON value such as 12.5 keeps its exact decimal value; a
/// missing tip reads as 0.
/// </summary>
public class SaltPayRequestedAmountResponse
{
    [JsonProperty("amount")]
    public decimal Amount { get; set; }
    [JsonProperty("currency")]
    public string Currency { get; set; }
    [JsonProperty("tip")]
    public decimal Tip { get; set; }
}

/// <summary>
/// Mirrors a card transaction record with mostly camelCase keys. Amount is kept as a string, so any
/// arithmetic needs an explicit parse, while Index and PersonId are ints that read as 0 when
/// absent.
/// </summary>
public class SaltPayStatusResponseContentService
{
    [JsonProperty("code")]
    public string Code { get; set; }
    [JsonProperty("index")]
    public int Index { get; set; }
    [JsonProperty("amount")]
    public string Amount { get; set; }
    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("currency")]
    public string Currency { get; set; }
    [JsonProperty("orderRef")]
    public string OrderRef { get; set; }
    [JsonProperty("personId")]
    public int PersonId { get; set; }
    [JsonProperty("request_id")]
    public string RequestId { get; set; }
    [JsonProperty("createdDate")]
    public string CreatedDate { get; set; }
    [JsonProperty("description")]
    public string Description { get; set; }
    [JsonProperty("initiatedFrom")]
    public string InitiatedFrom { get; set; }
    [JsonProperty("brand")]
    public string Brand { get; set; }
    [JsonProperty("operationType")]
    public string OperationType { get; set; }
    [JsonProperty("transactionId")]
    public string TransactionId { get; set; }
    [JsonProperty("vgs_request_id")]
    public string VgsRequestId { get; set; }
    [JsonProperty("fingerPrint")]
    public string FingerPrint { get; set; }
    [JsonProperty("referencedTransactions")]
    public string[] ReferencedTransactions { get; set; }
    [JsonProperty("transactionDate")]
    public string TransactionDate { get; set; }
    [JsonProperty("capturedDate")]
    public string CapturedDate { get; set; }
    [JsonProperty("maskedCardNumber")]
    public string MaskedCardNumber { get; set; }
    [JsonProperty("subscriptionGuid")]
    public string SubscriptionGuid { get; set; }
    [JsonProperty("externalCustomIdentifier")]
    public string ExternalCustomIdentifier { get; set; }
    [JsonProperty("externalSessionIdentifier")]
    public string ExternalSessionIdentifier { get; set; }
    [JsonProperty("externalTransactionIdentifier")]
    public string ExternalTransactionIdentifier { get; set; }
}

public class SaltPayPaymentResponseContentService
{
    [JsonProperty("created_at")]
    public string CreatedAt { get; set; }
    [JsonProperty("epos_instance_id")]
    public string EPosInstanceId { get; set; }
    [JsonProperty("payment_request_id")]
    public string PaymentRequestId { get; set; }
    /// <summary>
    /// The requested amount arrives as a nested object holding amount, currency and tip, not as
    /// flat fields on this class.
    /// </summary>
    [JsonProperty("requested_amount")]
    public SaltPayRequestedAmountResponse RequestedAmount { get; set; }
    [JsonProperty("source_reference_id")]
    public string SourceReferenceId { get; set; }
    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("store_id")]
    public string StoreId { get; set; }
    [JsonProperty("terminal_id")]
    public string TerminalId { get; set; }
    [JsonProperty("transaction_type")]
    public string TransactionType { get; set; }
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }
}

/// <summary>
/// Unlike the status content, this carries both transaction_id and zs_transaction_id, two separate
/// ids read from distinct keys.
/// </summary>
public class SaltPayPaymentResponseContent
{
    [JsonProperty("zs_client_id")]
    public string ZsClientId { get; set; }
    [JsonProperty("errors")]
    public string[] Errors { get; set; }
    [JsonProperty("service_id")]
    public string ServiceId { get; set; }
    [JsonProperty("service_response")]
    public SaltPayPaymentResponseContentService ServiceResponse { get; set; }
    [JsonProperty("service_response_type")]
    public string ServiceResponseType { get; set; }
    [JsonProperty("transaction_id")]
    public string TransactionId { get; set; }
    [JsonProperty("zs_transaction_id")]
    public string ZsTransactionId { get; set; }
    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("created_at")]
    public string CreatedAt { get; set; }
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }
}

public class SaltPayPaymentResponse : SaltPayBaseResponse
{
    /// <summary>
    /// Content is nullable: a reply with no content key leaves it null, so readers must check it
    /// before reaching ServiceResponse.
    /// </summary>
    public SaltPayPaymentResponseContent? Content { get; set; }
}

public class SaltPayPaymentResponseEnvelope
{
    public SaltPayPaymentResponse? Response { get; set; }
}

/// <summary>
/// Follows the same envelope pattern as payment and status, so a refund reply is read as
/// Envelope.Response.Content.ServiceResponse.
/// </summary>
public class SaltPayRefundResponseEnvelope
{
    public SaltPayRefundResponse? Response { get; set; }
}

public class SaltPayRefundResponse : SaltPayBaseResponse
{
    public SaltPayRefundResponseContent Content { get; set; }
}

public class SaltPayRefundResponseContent
{
    [JsonProperty("zs_client_id")]
    public string ZsClientId { get; set; }
    [JsonProperty("zs_transaction_id")]
    public string ZsTransactionId { get; set; }
    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("created_at")]
    public string CreatedAt { get; set; }
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }
    [JsonProperty("service_id")]
    public string ServiceId { get; set; }
    [JsonProperty("service_response")]
    public SaltPayRefundResponseContentService ServiceResponse { get; set; }
    [JsonProperty("service_response_type")]
    public string ServiceResponseType { get; set; }
}

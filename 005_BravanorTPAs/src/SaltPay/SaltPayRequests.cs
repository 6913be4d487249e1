/*
 * Defines the JSON request bodies sent to SaltPay: a shared header of client id, transaction id
 * and data type, extended by status, payment and refund/cancel requests that each carry an API-key
 * auth object and an operation-specific data object. Wire names come from System.Text.Json
 * attributes, so these types must be serialized with System.Text.Json; Newtonsoft.Json ignores
 * those attributes and would emit the C# property names instead.
 */
using System.Text.Json.Serialization;

namespace Bravanor.TPAs.SaltPay;

public class SaltPayBaseRequest
{
    [JsonPropertyName("zs_client_id")] public string? ZsClientId { get; set; }

    [JsonPropertyName("zs_transaction_id")]
    public string? ZsTransactionId { get; set; }

    [JsonPropertyName("data_type")] public string? DataType { get; set; }
}

public class SaltPayStatusRequest : SaltPayBaseRequest
{
    /// <summary>
    /// Auth and Data are created up front so callers can assign nested fields such as Auth.ApiKey
    /// directly; without this they start as null and such an assignment throws.
    /// </summary>
    public SaltPayStatusRequest()
    {
        Auth = new Auth();
        Data = new Data();
    }

    [JsonPropertyName("auth")] public Auth Auth { get; set; }

    [JsonPropertyName("data")] public Data Data { get; set; }
}

public class Auth
{
    [JsonPropertyName("apikey")] public string? ApiKey { get; set; }
}

public class Data
{
    [JsonPropertyName("transaction_id")]
    public string? TransactionId { get; set; }

    [JsonPropertyName("transaction_type")]
    public string? TransactionType { get; set; }
}

public class SaltPayPaymentRequestData
{
    [JsonPropertyName("amount")] public decimal Amount { get; set; }

    [JsonPropertyName("currency")] public string? Currency { get; set; }

    /// <summary>
    /// The wire name is camelCase while its siblings are snake_case; keep it exactly as written,
    /// since the serializer uses the attribute text verbatim.
    /// </summary>
    [JsonPropertyName("terminalSerialNumber")]
    public string? TerminalSerialNumber { get; set; }

    [JsonPropertyName("store_id")] public string? StoreId { get; set; }
}

public class SaltPayPaymentRequest : SaltPayBaseRequest
{
    [JsonPropertyName("auth")] public Auth? Auth { get; set; }
    [JsonPropertyName("data")] public SaltPayPaymentRequestData? Data { get; set; }

    public SaltPayPaymentRequest()
    {
        Auth = new Auth();
        Data = new SaltPayPaymentRequestData();
    }
}

public class SaltPayRefundCancelRequest : SaltPayBaseRequest
{
    [JsonPropertyName("auth")]
    public Auth Auth { get; set; }
    
    [JsonPropertyName("data")]
    public SaltPayRefundCancelRequestData Data { get; set; }

    public SaltPayRefundCancelRequest()
    {
        Auth = new Auth();
        Data = new SaltPayRefundCancelRequestData();
    }
}

public class SaltPayRefundCancelRequestData
{
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("gateway_payment_id")]
    public string? GatewayPaymentId { get; set; }
}

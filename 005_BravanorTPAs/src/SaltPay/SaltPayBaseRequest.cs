/*
 * Defines the JSON bodies sent to the SaltPay gateway for status, payment and refund or cancel
 * calls. Newtonsoft.Json serializes them under the key names given in each JsonProperty attribute.
 * Every request type extends SaltPayBaseRequest for the client id, transaction id and data type,
 * then adds an auth block and a data block whose shape depends on the call.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.SaltPay;

public class SaltPayBaseRequest
{
    [JsonProperty("zs_client_id")]
    public string ZsClientId { get; set; }
    
    [JsonProperty("zs_transaction_id")]
    public string ZsTransactionId { get; set; }
    
    [JsonProperty("data_type")]
    public string DataType { get; set; }
}

public class SaltPayStatusRequest : SaltPayBaseRequest
{
    /// <summary>
    /// Auth and Data are created up front so a caller can set ApiKey or TransactionId straight
    /// away; if they were left null, those assignments would throw.
    /// </summary>
    public SaltPayStatusRequest()
    {
        Auth = new Auth();
        Data = new Data();
    }
    
    [JsonProperty("auth")]
    public Auth Auth { get; set; }
    [JsonProperty("data")]
    public Data Data { get; set; }
}

public class Auth
{
    [JsonProperty("apikey")]
    public string ApiKey { get; set; }
}

public class Data
{
    [JsonProperty("transaction_id")]
    public string TransactionId { get; set; }
    [JsonProperty("transaction_type")]
    public string TransactionType { get; set; }
}

public class SaltPayPaymentRequestData
{
    [JsonProperty("amount")]
    public decimal Amount { get; set; }
    [JsonProperty("currency")]
    public string Currency { get; set; }
    /// <summary>
    /// This key is camelCase while its sibling keys are snake_case, so the attribute on each
    /// property, not a naming policy, fixes every key in the output.
    /// </summary>
    [JsonProperty("terminalSerialNumber")]
    public string TerminalSerialNumber { get; set; }
    [JsonProperty("store_id")]
    public string StoreId { get; set; }
}

public class SaltPayPaymentRequest : SaltPayBaseRequest
{
    public SaltPayPaymentRequest()
    {
        Auth = new Auth();
        Data = new SaltPayPaymentRequestData();
    }
    
    [JsonProperty("auth")]
    public Auth Auth { get; set; }
    
    [JsonProperty("data")]
    public SaltPayPaymentRequestData Data { get; set; }
}

public class SaltPayRefundCancelRequest : SaltPayBaseRequest
{
    public SaltPayRefundCancelRequest()
    {
        Auth = new Auth();
        Data = new SaltPayRefundCancelRequestData();
    }
    
    [JsonProperty("auth")]
    public Auth Auth { get; set; }
    
    [JsonProperty("data")]
    public SaltPayRefundCancelRequestData Data { get; set; }
}

public class SaltPayRefundCancelRequestData
{
    [JsonProperty("amount")]
    public decimal Amount { get; set; }
    [JsonProperty("gateway_payment_id")]
    public string GatewayPaymentId { get; set; }
}

/*
 * Holds reply shapes read with Newtonsoft.Json: a token reply whose properties map to snake_case
 * keys, and order and cancel replies whose untagged properties bind by property name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bravanor.TPAs.VivaWallet;

public class OAuth2Response
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }
    /// <summary>
    /// ExpiresIn is the raw count from the reply; nothing here turns it into an expiry time.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }
    [JsonProperty("token_type")]
    public string TokenType { get; set; }
    [JsonProperty("scope")]
    public string Scope { get; set; }
}

public class PaymentOrderResponse
{
    public long OrderCode { get; set; }
}

public class OrderRetrieveResponse
{
    public long OrderCode { get; set; }
    public string? SourceCode { get; set; }
    public List<string>? Tags { get; set; }
    public int TipAmount { get; set; }
    public string? RequestLang { get; set; }
    public string? MerchantTrns { get; set; }
    public string? CustomerTrns { get; set; }
    public int MaxInstallments { get; set; }
    public int RequestAmount { get; set; }
    public DateTime ExpirationDate { get; set; }
    /// <summary>
    /// StateId is kept as the raw integer code; nothing in this file maps it to named states.
    /// </summary>
    public int StateId { get; set; }
    public static OrderRetrieveResponse NullInstance;
}

public class CancelResponse
{
    public long OrderCode { get; set; }
    public int ErrorCode { get; set; }
    public string? ErrorText { get; set; }
    public DateTime TimeStamp { get; set; }
    public string? CorrelationId { get; set; }
    public int EventId { get; set; }
    public bool Success { get; set; }
    public static CancelResponse NullInstance;
}

/*
 * Holds SaltPay status replies: an envelope wraps a response carrying a numeric status code, a
 * message and content whose snake_case keys map through Newtonsoft.Json JsonProperty attributes,
 * which System.Text.Json ignores. The unattributed names rely on Newtonsoft matching keys
 * case-insensitively by default, and service_response is typed with a Paybyrd class, so changes to
 * that class alter how this content is read.
 */
using Newtonsoft.Json;
using Bravanor.TPAs.Paybyrd;

namespace Bravanor.TPAs.SaltPay;

public class SaltPayBaseResponse
{
    public int StatusCode { get; set; }
    public string? StatusMessage { get; set; }
}

public class SaltPayStatusResponseEnvelope
{
    public SaltPayStatusResponse? Response { get; set; }
}

public class SaltPayStatusResponse : SaltPayBaseResponse
{
    public SaltPayStatusResponseContent? Content { get; set; }
}

public class SaltPayStatusResponseContent
{
    [JsonProperty("zs_client_id")] public string? ZsClientId { get; set; }

    [JsonProperty("zs_transaction_id")]
    public string? ZsTransactionId { get; set; }

    [JsonProperty("status")] public string? Status { get; set; }

    [JsonProperty("created_at")] public string? CreatedAt { get; set; }

    [JsonProperty("updated_at")] public string? UpdatedAt { get; set; }

    [JsonProperty("errors")] public string[]? Errors { get; set; }

    [JsonProperty("service_id")] public string? ServiceId { get; set; }

    [JsonProperty("service_response")]
    public PaybyrdStatusResponseContentService? ServiceResponse { get; set; }

    [JsonProperty("service_response_type")]
    public string? ServiceResponseType { get; set; }
}

/// <summary>
/// Amount and tip are decimals, so a reply without these keys leaves them at 0 rather than null.
/// </summary>
public class SaltPayRequestedAmountResponse
{
    [JsonProperty("amount")] public decimal Amount { get; set; }
    [JsonProperty("currency")] public string? Currency { get; set; }

    [JsonProperty("tip")] public decimal Tip { get; set; }
}

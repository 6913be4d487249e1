/*
 * Pairs a transaction id and type, mapped by Newtonsoft.Json to the snake_case keys transaction_id
 * and transaction_type.
 */
using Newtonsoft.Json;
using Bravanor.Commons;

namespace Bravanor.TPAs.EvraRa.Request;

public class RequestDataStatus
{
    [JsonProperty("transaction_id")]
    public string TransactionId { get; set; }
    
    [JsonProperty("transaction_type")]
    public string TransactionType { get; set; }
    
}

/*
 * The payment body has a decimal Total, which keeps exact cents, and a reference under the
 * snake_case transaction_ref key.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectPaymentRequest
    {
        [JsonProperty("total")]
        public decimal Total { get; set; } // 1

        [JsonProperty("transaction_ref")]
        public string? TransactionRef { get; set; } // 2
    }
}

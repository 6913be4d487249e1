/*
 * Adds nothing to MBConnectPaymentRequest, so it serializes to the same total and transaction_ref
 * keys.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectPaymentWithReceiptRequest : MBConnectPaymentRequest
    {
    }
}

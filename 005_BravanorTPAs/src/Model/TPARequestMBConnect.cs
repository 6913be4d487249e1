/*
 * Holds two request models with ToJson converters. TPARequestMBConnect carries only the device IP.
 * TPARequestMBConnectRefund extends the refund request with an OriginalTransactionData block.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestMBConnect
    {
        public string? DeviceIP { get; set; } // 1

        /// <summary>
        /// Returns null for null and the same object when it already has this type. Any other
        /// object is parsed as JSON from jsonObj.ToString().
        /// </summary>
        public static TPARequestMBConnect? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestMBConnect)
            {
                return (TPARequestMBConnect)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestMBConnect>(jsonObj.ToString());
        }
    }

    public class TPARequestMBConnectRefund : TPARequestRefund
    {
        public MBConnect.OriginalTransactionData OriginalTransactionData { get; set; } // 1

        /// <summary>
        /// This method has no same-type shortcut: every non-null argument goes through ToString and
        /// is then parsed as JSON.
        /// </summary>
        public static TPARequestMBConnectRefund? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<TPARequestMBConnectRefund>(jsonObj.ToString());
        }
    }
}

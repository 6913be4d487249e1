/*
 * Has the same four required strings and optional ApiKey as the other terminal-settings request,
 * plus a required StoreId. Object initializers must therefore set all five required members.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestSaltPay
    {
        public required string SerNum { get; set; } //1
        public required string Loja { get; set; } //2
        public required string NumPosto { get; set; } //3
        public required string TerminalSerialNumber { get; set; } //4
        public string? ApiKey { get; set; } //5
        public required string StoreId { get; set; } //6

        /// <summary>
        /// Null gives null and an existing instance comes back unchanged. Anything else is parsed
        /// from its ToString text with Newtonsoft.
        /// </summary>
        public static TPARequestSaltPay? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestSaltPay)
            {
                return (TPARequestSaltPay)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestSaltPay>(jsonObj.ToString());
        }
    }
}

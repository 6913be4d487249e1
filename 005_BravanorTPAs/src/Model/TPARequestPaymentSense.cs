/*
 * Adds an API URL and key, plus installer, POS and terminal ids, to the language-code request. All
 * of them are optional strings.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestPaymentSense : TPARequestLanguageCode
    {
        public string? ApiUrl { get; set; } //1
        public string? ApiKey { get; set; } //2
        public string? InstallerId { get; set; } //3
        public string? POSId { get; set; } //4
        public string? TerminalId { get; set; } //5

        /// <summary>
        /// Null stays null and an existing instance is returned unchanged. Any other object is
        /// rendered with ToString and deserialized, so malformed text throws from Newtonsoft.
        /// </summary>
        public static TPARequestPaymentSense? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestPaymentSense)
            {
                return (TPARequestPaymentSense)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestPaymentSense>(jsonObj.ToString());
        }
    }
}

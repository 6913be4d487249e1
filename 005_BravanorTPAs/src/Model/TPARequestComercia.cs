/*
 * Extends the language-code request with an API URL, and converts an untyped payload into this
 * type.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestComercia : TPARequestLanguageCode
    {
        public string? ApiUrl { get; set; } //1

        /// <summary>
        /// Null gives null, and an existing instance is returned unchanged. Anything else is parsed
        /// from its ToString text; a JObject, for example, yields its JSON.
        /// </summary>
        public static TPARequestComercia? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestComercia)
            {
                return (TPARequestComercia)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestComercia>(jsonObj.ToString());
        }
    }
}

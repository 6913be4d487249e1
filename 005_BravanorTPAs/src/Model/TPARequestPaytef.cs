/*
 * Adds a device IP to the language-code request base.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestPaytef : TPARequestLanguageCode
    {
        public string? DeviceIP { get; set; } //1

        /// <summary>
        /// Null gives null and an instance of this type comes back as is. Otherwise the object's
        /// ToString output is parsed as JSON.
        /// </summary>
        public static TPARequestPaytef? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestPaytef)
            {
                return (TPARequestPaytef)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestPaytef>(jsonObj.ToString());
        }
    }
}

/*
 * Adds a device IP to the language-code request base.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestVerifoneP630 : TPARequestLanguageCode
    {
        public string? DeviceIP { get; set; } //1

        /// <summary>
        /// Null gives null and an instance of this type is returned as is. Any other object's
        /// ToString output is parsed as JSON.
        /// </summary>
        public static TPARequestVerifoneP630? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestVerifoneP630)
            {
                return (TPARequestVerifoneP630)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestVerifoneP630>(jsonObj.ToString());
        }
    }
}

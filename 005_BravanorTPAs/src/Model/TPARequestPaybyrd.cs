/*
 * Terminal settings made of four required strings and an optional ApiKey. The compiler makes any
 * object initializer set all four required strings.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestPaybyrd
    {
        public required string SerNum { get; set; } //1
        public required string Loja { get; set; } //2
        public required string NumPosto { get; set; } //3
        public required string TerminalSerialNumber { get; set; } //4
        public string? ApiKey { get; set; } //5

        /// <summary>
        /// Null stays null and an instance of this type is returned unchanged. Anything else is
        /// deserialized from its ToString text, so text that is not JSON makes Newtonsoft throw.
        /// </summary>
        public static TPARequestPaybyrd? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestPaybyrd)
            {
                return (TPARequestPaybyrd)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestPaybyrd>(jsonObj.ToString());
        }
    }
}

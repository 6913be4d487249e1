/*
 * Four settable properties that mirror the request type: a string, an int, a bool, and a string
 * named arrayExample.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

namespace lorderio.mpos.framework.payments.wrapper.services.model
{
    public class ConfigurationNexGoResponse
    {
        
        public string textExample { get; set; }
        public int codeExample { get; set; }
        public string arrayExample { get; set; }
        public bool boolExample { get; set; }
    }
}

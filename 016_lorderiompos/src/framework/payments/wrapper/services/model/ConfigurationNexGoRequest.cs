/*
 * Four settable properties: a string, an int, a bool, and a string named arrayExample. The class
 * contains no logic.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

namespace lorderio.mpos.framework.payments.wrapper.services.model
{
    public class ConfigurationNexGoRequest
    {
        
        public string textExample { get; set; }
        public int codeExample { get; set; }
        public string arrayExample { get; set; }
        public bool boolExample { get; set; }
    }
}

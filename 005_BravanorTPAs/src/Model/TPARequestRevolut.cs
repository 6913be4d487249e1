using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestRevolut
    {
        public string? ApiKey { get; set; }
        public string? LocationId { get; set; }
        public string? TerminalId { get; set; }
        public bool Sandbox { get; set; }
        public string? Loja { get; set; }
        public string? SerNum { get; set; }
        public int Posto { get; set; }

        public static TPARequestRevolut? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestRevolut)
            {
                return (TPARequestRevolut)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestRevolut>(jsonObj.ToString()!);
        }
    }
}

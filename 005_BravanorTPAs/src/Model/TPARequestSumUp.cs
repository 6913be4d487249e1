using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestSumUp : TPARequestLanguageCode
    {
        public int ApiEnvironment { get; set; }
        public string? MerchantId { get; set; }
        public string? ParingCode { get; set; }
        public string? TerminalSerialNumber { get; set; }
        public string? Loja { get; set; }
        public string? SerNum { get; set; }
        public int Posto { get; set; }

        public static TPARequestSumUp? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestSumUp)
            {
                return (TPARequestSumUp)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestSumUp>(jsonObj.ToString()!);
        }
    }
}

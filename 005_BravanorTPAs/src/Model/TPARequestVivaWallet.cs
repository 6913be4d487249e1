using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestVivaWallet : TPARequestLanguageCode
    {
        public string? ClientId { get; set; }
        public string? ClientSecret { get; set; }
        public string? DeviceIP { get; set; }
        public string? SourceCode { get; set; }

        public static TPARequestVivaWallet? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestVivaWallet)
            {
                return (TPARequestVivaWallet)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestVivaWallet>(jsonObj.ToString()!);
        }
    }
}

using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestVivaWalletEvraRa : TPARequestLanguageCode
    {
        public int ApiEnvironment { get; set; }
        public string? ApiKey { get; set; }
        public string? ApiSecret { get; set; }
        public string? CashRegisterId { get; set; }
        public string? MerchantId { get; set; }
        public string? SourceCode { get; set; }
        public string? TerminalSerialNumber { get; set; }
        public string? Loja { get; set; }
        public string? SerNum { get; set; }
        public int Posto { get; set; }
        public int ISVMode { get; set; }

        public static TPARequestVivaWalletEvraRa? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestVivaWalletEvraRa)
            {
                return (TPARequestVivaWalletEvraRa)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestVivaWalletEvraRa>(jsonObj.ToString()!);
        }
    }
}

using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestIngenico
    {
        public string? DeviceIP { get; set; }
        public int Port { get; set; }
        public int? PrintMode { get; set; }

        public static TPARequestIngenico? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestIngenico)
            {
                return (TPARequestIngenico)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestIngenico>(jsonObj.ToString()!);
        }
    }
}

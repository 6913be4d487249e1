using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    public class TPARequestBaseCOM
    {
        public int PortNumber { get; set; }
        public int BaudRate { get; set; }
        public int? PrintMode { get; set; }


        public TPARequestBaseCOM SetBaudRate(int baudRate)
        {
            BaudRate = baudRate;
            return this;
        }

        public static TPARequestBaseCOM? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            if (jsonObj is TPARequestBaseCOM)
            {
                return (TPARequestBaseCOM)jsonObj;
            }

            return JsonConvert.DeserializeObject<TPARequestBaseCOM>(jsonObj.ToString()!);
        }
    }
}

using Newtonsoft.Json;

namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// What a caller of the TPA routes sends: the model, the terminal's settings (TPAConfigs, or read from the
    /// station's stored settings when absent) and the operation's own data.
    /// </summary>
    public class TPARequest
    {
        public string? Model { get; set; }
        public int? Posto { get; set; }
        public object? TPAConfigs { get; set; }
        public string? Terminal { get; set; }
        public TPARequestPurchase? Purchase { get; set; }
        public TPARequestRefund? Refund { get; set; }
        public TPARequestLastTransaction? LastTransaction { get; set; }
        public TPARequestConnect? Connect { get; set; }
    }

    public class TPARequestPurchase
    {
        public int Cents { get; set; }
    }

    public class TPARequestRefund
    {
        public string? Reference { get; set; }
        public int ReturnAmountCents { get; set; }

        public static TPARequestRefund? ToJson(object jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TPARequestRefund>(jsonObj.ToString()!);
        }
    }

    public class TPARequestLastTransaction
    {
        public string? OriginalId { get; set; }
    }

    public class TPARequestConnect
    {
        public string? DeviceId { get; set; }
        public string? DeviceName { get; set; }
    }
}

/*
 * Newtonsoft.Json models for the gateway's device replies. A single-device reply and a device-list
 * reply share the same nesting under Response, Content and service_response, and differ only in
 * the innermost type. The shared members come from ResponseBaseData and ContentBaseData.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.EvraRa.Response
{
    // The gateway's replies to the device calls (pair, read, remove, list).

    public class EvraRaResponse
    {
        [JsonProperty("Response")]
        public ResponseDeviceData Response { get; set; }
    }

    public class ResponseDeviceData : ResponseBaseData
    {
        [JsonProperty("Content")]
        public ContentDataDevice Content { get; set; }
    }

    public class ContentDataDevice : ContentBaseData
    {
        [JsonProperty("service_response")]
        public ServiceResponseDevice ServiceResponse { get; set; }
    }

    /// <summary>
    /// One device entry. The same type serves a single reply and each item of a list.
    /// </summary>
    public class ServiceResponseDevice
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("device")]
        public DeviceIdentity Device { get; set; }
    }

    public class DeviceIdentity
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }
    }

    public class EvraRaResponseDevices
    {
        [JsonProperty("Response")]
        public ResponseDevicesData Response { get; set; }
    }

    public class ResponseDevicesData : ResponseBaseData
    {
        [JsonProperty("Content")]
        public ContentDataDevices Content { get; set; }
    }

    public class ContentDataDevices : ContentBaseData
    {
        [JsonProperty("service_response")]
        public ServiceResponseDevices ServiceResponse { get; set; }
    }

    public class ServiceResponseDevices
    {
        /// <summary>
        /// A null or missing "items" value leaves this property null rather than an empty list.
        /// </summary>
        [JsonProperty("items")]
        public List<ServiceResponseDevice> Items { get; set; }
    }
}

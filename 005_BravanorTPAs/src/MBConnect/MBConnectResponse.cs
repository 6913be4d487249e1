/*
 * Defines a response that carries only a message string under the message key, plus five empty
 * subclasses that give each MBConnectService call its own return type over that same JSON shape.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.MBConnect
{
    public class MBConnectMessageResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class MBConnectCredentialsResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectGeneratePairingCodeResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectPairingResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectValidatePairingCodeResponse : MBConnectMessageResponse
    {
    }

    public class MBConnectConfigResponse : MBConnectMessageResponse
    {
    }
}

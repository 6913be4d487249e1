/*
 * Host provider for production: supplies the base address and the four pinned certificate
 * thumbprints that AbstractHttpProvider checks.
 */
namespace lorderio.mpos.sdk.services.communication.host.providers
{
    class HttpProviderLive : AbstractHttpProvider
    {
        private static string[] fingerPrints = {
            "B11A362F30E3D90234A92628959FFF505C30A2A9",
            "90B18ED6275532E71FE682D9CDABA82F21127AD6",
            "924FD9C500215FA024D4215786E2D2AC198121ED",
            "67B71DB0250D73B068F92E19E86DAD89A40603FE"
        };
        private static string hostname1 = "payments.live.example/pos/";

        protected override string getURL(string uri)
        {
            // MPOS_HOST_URL, when set, replaces the whole base including the scheme. The uri is
            // appended as it is, so a set value needs the same trailing slash as the default.
            return (System.Environment.GetEnvironmentVariable("MPOS_HOST_URL") ?? "https://" + hostname1) + uri;
        }

        protected override string[] getFingerPrints()
        {
            return fingerPrints;
        }
    }
}

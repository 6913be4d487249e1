/*
 * Host provider for the test environment. Its pinned list holds the live list's four thumbprints
 * plus one more, so any certificate accepted in live is accepted here too.
 */
namespace lorderio.mpos.sdk.services.communication.host.providers
{
    class HttpProviderTest : AbstractHttpProvider
    {
        private static string[] fingerPrints = {
            "B11A362F30E3D90234A92628959FFF505C30A2A9",
            "90B18ED6275532E71FE682D9CDABA82F21127AD6",
            "924FD9C500215FA024D4215786E2D2AC198121ED",
            "67B71DB0250D73B068F92E19E86DAD89A40603FE",
            "D3627DC31F8275B72F641164AC4A1D15C4F36954"
        };
        private static string hostname1 = "payments.test.example/pos/";

        protected override string getURL(string uri)
        {
            // Follows the live provider's rule: MPOS_HOST_URL overrides scheme and host, and the
            // uri is appended directly.
            return (System.Environment.GetEnvironmentVariable("MPOS_HOST_URL") ?? "https://" + hostname1) + uri;
        }

        protected override string[] getFingerPrints()
        {
            return fingerPrints;
        }
    }
}

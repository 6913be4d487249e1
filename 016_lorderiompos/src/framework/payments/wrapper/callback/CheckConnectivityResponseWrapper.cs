/*
 * Serialized by CallbackHandler as the JSON answer to CheckConnectivity.
 */
namespace lorderio.mpos.framework.payments.wrapper.callback
{
    public class CheckConnectivityResponseWrapper
    {
        public bool haveConnectivity { get; set; }
    }
}

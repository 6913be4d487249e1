/*
 * An internal host channel that sends string data asynchronously to a URI with a millisecond
 * timeout and a media type, and also has a synchronous connectivity check.
 */
using lorderio.mpos.framework.helpers.communication.support;
using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.communication.host {
    interface HostCommunicationProvider {
        Task<string> request(string uri, string data, int timeoutMillis, string mediaType, CommResult commResult);
        bool checkConnectivity();
    }
}

/*
 * Base for the host HTTP providers. It posts data to a URL the subclass supplies and records each
 * in-flight request's cancellation source so cancelAll can stop it. It also checks server
 * certificates against the subclass's list of SHA-1 thumbprints. Subclasses supply only getURL and
 * getFingerPrints. Each public request installs PinPublicKey as the process-wide certificate
 * validation callback before sending.
 */
using lorderio.mpos.framework.helpers.communication;
using lorderio.mpos.framework.helpers.communication.support;
using lorderio.mpos.framework.services.communication.host;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace lorderio.mpos.sdk.services.communication.host.providers
{
    abstract class AbstractHttpProvider : HostCommunicationProvider
    {
        /// <summary>
        /// Keyed by the token source's hash code; only requests that are still in flight appear
        /// here.
        /// </summary>
        protected Dictionary<int, CancellationTokenSource> cancellationTokenMap = new Dictionary<int, CancellationTokenSource>();

        protected abstract string getURL(string uri);
        protected abstract string[] getFingerPrints();

        /// <summary>
        /// The inner overload performs the post itself; the public overload wraps it with
        /// registration and cleanup of the token source.
        /// </summary>
        protected async Task<string> request(string uri, string data, CancellationTokenSource cts, string mediaType, int timeoutMillis, CommResult commResult)
        {
            return await HttpHelper.PostHttpAsync(getURL(uri), data, cts, mediaType, timeoutMillis, commResult);
        }

        public async Task<string> request(string uri, string data, int timeoutMillis, string mediaType, CommResult commResult)
        {
            // Create a CancellationTokenSource
            CancellationTokenSource cts = new CancellationTokenSource(timeoutMillis);
            // The source passed to the post cancels itself after timeoutMillis, so a request stops
            // either on timeout or through cancelAll.
            int token = cts.GetHashCode();
            cancellationTokenMap.Add(token, cts);

            // ServicePointManager holds one callback for the whole process. This affects every
            // connection made through it, and the instance set by the latest request is the one
            // consulted.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(this.PinPublicKey);

            Task<string> res = request(uri, data, cts, mediaType, timeoutMillis, commResult);
            // The entry is removed once the task completes, so cancelAll can reach a request
            // already in flight.
            try
            {
                return await res;
            }
            finally
            {
                cancellationTokenMap.Remove(token);
            }
        }

        public void cancelAll()
        {
            try
            {
                // Once cancelAll clears the map, the pending requests' finally blocks call Remove
                // on missing keys, which just returns false.
                foreach (KeyValuePair<int, CancellationTokenSource> entry in this.cancellationTokenMap)
                {
                    // Cancel can throw AggregateException when a registered callback fails, and
                    // ObjectDisposedException on a disposed source. Both are swallowed, and the
                    // map is then left uncleared.
                    entry.Value.Cancel();
                }
                cancellationTokenMap.Clear();
            }
            catch (ObjectDisposedException) { }
            catch (AggregateException) { }
        }

        public bool checkConnectivity()
        {
            // Reports only whether some network interface is up, not whether the host can be
            // reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Accepts a certificate only by matching a pinned thumbprint. GetCertHashString yields
        /// uppercase hex and string.Equals is case-sensitive, so the pinned entries must be
        /// uppercase too.
        /// </summary>
        public bool PinPublicKey(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
                return false;

            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                return false;

            // At this point only RemoteCertificateChainErrors can still be set.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                // The chain did not validate: only a pinned server certificate itself is accepted.
                var leafString = certificate.GetCertHashString();

                foreach (var item in getFingerPrints())
                {
                    if (string.Equals(leafString, item))
                        return true;
                }

                return false;
            }

            // With no policy errors, a match on any element of the validated chain is enough;
            // ChainElements starts with the server certificate and runs up to the root.
            if (chain == null)
                return false;

            var enumerator = chain.ChainElements.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var issuerString = enumerator.Current.Certificate.GetCertHashString();

                foreach (var item in getFingerPrints())
                {
                    if (string.Equals(issuerString, item))
                        return true;
                }
            }

            return false;
        }
    }
}

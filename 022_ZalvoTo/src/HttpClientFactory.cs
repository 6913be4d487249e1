using Firebase;

namespace ZalvoTo
{
    /// <summary>
    /// Factory to inject necessary HTTP headers when calling to Firebase APIs
    /// </summary>
#pragma warning disable CS8764
    public class HttpClientFactory : IHttpClientFactory
    {
        /// <summary>
        /// Each call returns a new proxy carrying the timeout Firebase asks for; nothing is cached
        /// or shared.
        /// </summary>
        public IHttpClientProxy GetHttpClient(TimeSpan? timeout)
        {
            return new ClientProxy(timeout);
        }
    }
}

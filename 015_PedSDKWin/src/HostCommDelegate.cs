 
/*
 * Signature for sending string data to a URL with a timeout in milliseconds and a media type,
 * returning a string.
 */
namespace PedSDK_Win
{
	public delegate string HostCommDelegate(string url, string data, int timeoutMillis, string mediaType);
}

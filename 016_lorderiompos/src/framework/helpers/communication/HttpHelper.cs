/*
 * Posts a request body to a URL with HttpClient and returns the response body as a string,
 * recording the outcome in a CommResult. For "application/octet-stream" the request string is read
 * as hex and sent as raw bytes, and the response bytes return as an uppercase hex string; other
 * media types send UTF-8 text. Failures do not propagate: they set Status to Error and yield an
 * empty string. The public overloads blank the body whenever Status is not Success.
 */
using lorderio.mpos.framework.helpers.communication.support;
using lorderio.mpos.framework.modifiers.helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace lorderio.mpos.framework.helpers.communication
{
    class HttpHelper
    {
        /// <summary>
        /// commResult is filled in place: ExternalStatus gets the HTTP status code when a response
        /// arrives; Status is Success for 200, Forbidden for 403, and Error for any other code or
        /// exception.
        /// </summary>
        private static async Task<string> _PostHttpAsync(string address, string request, CancellationTokenSource cts, string mediaType, int timeoutMillis, CommResult commResult)
        {
            bool isHex = false;
            string result;
            using var client = new HttpClient();
            /*======configure connection======*/
            try
            {
                Uri uri = new Uri(address);
                if (mediaType == "application/octet-stream")
                {
                    isHex = true;
                }

                using var handler = new HttpClient();
                // This setting is process-wide, so it also applies to other connections made
                // through ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Convert request from Hex to octet-stream format: the bytes go on the wire as they are.
                System.Net.Http.HttpContent content;
                if (isHex)
                {
                    // E.g. "0A1B" becomes bytes 0x0A, 0x1B; an odd-length or non-hex request
                    // throws FormatException, which the catch below turns into Error.
                    content = new ByteArrayContent(HexHelper.toBytes(request));
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mediaType);
                }
                else
                    content = new StringContent(request, System.Text.Encoding.UTF8, mediaType);
                // A client timeout surfaces as TaskCanceledException and ends as Error with an
                // empty result.
                client.Timeout = System.TimeSpan.FromMilliseconds(timeoutMillis);
                using HttpResponseMessage httpResponse = await client.PostAsync(uri, content);

                // Convert response from octet-stream to Hex format
                result = isHex ? HexHelper.toHexString(await httpResponse.Content.ReadAsByteArrayAsync())
                    : await httpResponse.Content.ReadAsStringAsync();

                // Cancellation is checked only after the body is read; if the token has fired by
                // then, the OperationCanceledException is caught by the general handler.
                cts.Token.ThrowIfCancellationRequested();

                commResult.ExternalStatus = (int)httpResponse.StatusCode;
                commResult.Status = CommStatus.Success;

                // E.g. a 404 sets ExternalStatus to 404 and Status to Error; the body is still
                // returned here but cleared by the public overload.
                if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    if(httpResponse.StatusCode == System.Net.HttpStatusCode.Forbidden )
                    { 
                        commResult.Status = CommStatus.Forbidden;
                    } 
                    else
                    {
                        commResult.Status = CommStatus.Error;
                    }        
                }

                return result == null ? string.Empty : result;
            }
            catch (TaskCanceledException)
            {
                commResult.Status = CommStatus.Error;
                return string.Empty;
            }
            catch (Exception)
            {
                commResult.Status = CommStatus.Error;
                return string.Empty;
            }
        }

        public static async Task<string> PostHttpAsync(string url, string request, CancellationTokenSource cts, string mediaType, int timeoutMillis, CommResult commResult)
        {
            string resultContent = await _PostHttpAsync(url, request, cts, mediaType, timeoutMillis, commResult);
            // Callers therefore get a body only for a 200 response.
            if (commResult.Status != CommStatus.Success)
            {
                resultContent = "";
            }

            return resultContent;

        }

        public static async Task<string> PostHttpAsync(string url, string request, int timeoutMillis, string mediaType, CommResult commResult)
        {
            // The token source cancels after the same timeoutMillis that is used for the client
            // timeout.
            CancellationTokenSource cts = new CancellationTokenSource(timeoutMillis);
            return await PostHttpAsync(url, request, cts, mediaType, timeoutMillis, commResult);
        }
    }
}

/*
 * Requests OAuth tokens over HTTP POST. RenewToken resets the inherited request parameters,
 * optionally adds a verifier, signs, form-encodes the parameters into the body and posts them
 * through BuildWebRequest. It then parses the reply into an OAuthResponse and stores the returned
 * token and token secret on this instance for later requests. BuildWebRequest writes the whole
 * body before returning, so callers only read the response. Given an instance, it also adds an
 * Authorization header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using OAuth;



namespace Travel
{
    /// <summary>
    /// Provides methods for performing OAuth logins.
    /// </summary>
    public class TaxFreeOAuth : Manager
    {
        public TaxFreeOAuth() : base() { }
        public TaxFreeOAuth(string consumerKey, string consumerSecret) : base(consumerKey, consumerSecret) { }
        public TaxFreeOAuth(string consumerKey, string consumerSecret, string token, string tokenSecret) : base(consumerKey, consumerSecret, token, tokenSecret) { }

        // Encodes parameters as OAuth requires
        protected static string UrlEncodeRequestParameters(ICollection<KeyValuePair<string, string>> p)
        {
            StringBuilder sb = new StringBuilder();

            // Keys are sorted before encoding, so with keys consumer_key, consumer_secret and
            // version the result is "oauth_consumer_key=…&oauth_version=…", and the secret is left
            // out.
            var oAuthParams = p.OrderBy(x => x.Key);
            foreach (KeyValuePair<string, string> item in oAuthParams)
            {
                //just do quick filtering
                if (string.IsNullOrEmpty(item.Value) || //skip nulls
                     item.Key.EndsWith("secret")) //skip consumer and token secret
                {
                    continue;

                }
                // Keys are stored without the prefix, so "oauth_" is added here to each one.
                sb.AppendFormat("oauth_{0}={1}&",item.Key, UrlEncode(item.Value));
            }
            // Drops the trailing separator; the result is empty if every parameter was filtered
            // out.
            string query = sb.ToString().TrimEnd('&');
            return query;
        }

        public OAuthResponse AcquireToken(string url)
        {

            // A null pin means no verifier is added and the callback parameter is kept.
            return RenewToken(url,null );
        }
        
    
        public OAuthResponse RenewToken( string url, string pin)
        {
            // Clear any parameters that may already exist
            NewRequest();

            // With a pin, the verifier replaces the callback so the request exchanges an
            // authorized token rather than asking for a new one.
            if(!(string.IsNullOrEmpty(pin))){
                _params["verifier"]= pin;
                _params.Remove("callback");
            }

            Sign(url, "POST");
            string query = UrlEncodeRequestParameters(_params);
            var req = BuildWebRequest(url, query, "application/x-www-form-urlencoded");
            
           
            // The signed parameters travel in the form body, since the three-argument overload
            // adds no Authorization header.
            using (var tokenResponse = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(tokenResponse.GetResponseStream()))
            {
                string responseText = reader.ReadToEnd();
                OAuthResponse response = new OAuthResponse(responseText);
                // swap out the token and token secret
                this["token"] = response["oauth_token"];
                this["token_secret"] = response["oauth_token_secret"];
                if (!(string.IsNullOrEmpty(pin))) _params.Remove("verifier");
                return response;
            }
        }

        public static HttpWebRequest BuildWebRequest(string url, string message, string content_type, TaxFreeOAuth oAuth) {
  
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.UserAgent = "Mozilla/4.0 (compatible; .NET Framework)";
            // Sends the body at once instead of waiting for a 100 Continue reply.
            webRequest.ServicePoint.Expect100Continue = false;
            
            if (oAuth != null)
            {
                var authzhdr = oAuth.GenerateAuthzHeader(url, "POST");

                webRequest.Headers.Add("Authorization", authzhdr);
                webRequest.PreAuthenticate = true;
            }
           

            if (content_type.Equals("application/json"))
            {
                var sb = new StringBuilder();
                foreach (var c in message)
                {
                    if (c > 127)
                    {
                        var encodedValue = "\\u" + ((int)c).ToString("x4");
                        sb.Append(encodedValue);
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                message = sb.ToString();
            }


            // set the request.ContentLength to be the message body length 
            webRequest.ContentType = content_type;
            // Character count equals byte count because ASCIIEncoding writes one byte per
            // character, replacing anything above 127 with '?'.
            webRequest.ContentLength = message.Length;

            // Opening the request stream starts the request, so headers and length must already be
            // set.
            Stream webpageStream = webRequest.GetRequestStream();
            ASCIIEncoding encoding = new ASCIIEncoding();
            webpageStream.Write(encoding.GetBytes(message), 0, message.Length);
            webpageStream.Close();
            return webRequest;
        }

        // Overload 
        public static HttpWebRequest BuildWebRequest(string url, string message,
        string content_type)
        {
            // The cast picks the four-argument overload, so the request is sent without an
            // Authorization header.
            return BuildWebRequest(url, message, content_type, (TaxFreeOAuth)null);
        }
    }
}

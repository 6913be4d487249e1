/*
 * Signs OAuth 1.0a requests from one dictionary that holds both the protocol values and the two
 * secrets, keyed without the "oauth_" prefix. GenerateAuthzHeader calls NewRequest for a fresh
 * nonce and timestamp, then Sign, which hands the non-secret values, now prefixed, to the static
 * Signature and uses the secrets only as its key. One instance holds a single request's nonce and
 * signature at a time, so a call overwrites the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    /// <summary>
    /// OAuth 1.0a request signing (HMAC-SHA1). Parameters are kept without the "oauth_" prefix.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Any key ending in "secret" is kept out of both the signed set and the header.
        /// </summary>
        protected Dictionary<string, string> _params;

        public Manager()
        {
            // The empty defaults are dropped later, because Signature and the header skip empty
            // values; "oob" is not empty, so the callback goes into every signature and header.
            _params = new Dictionary<string, string>
            {
                ["callback"] = "oob",
                ["consumer_key"] = "",
                ["consumer_secret"] = "",
                ["token"] = "",
                ["token_secret"] = "",
                ["signature_method"] = "HMAC-SHA1",
                ["version"] = "1.0",
            };
        }

        public Manager(string consumerKey, string consumerSecret) : this(consumerKey, consumerSecret, "", "") { }

        public Manager(string consumerKey, string consumerSecret, string token, string tokenSecret) : this()
        {
            _params["consumer_key"] = consumerKey;
            _params["consumer_secret"] = consumerSecret;
            _params["token"] = token;
            _params["token_secret"] = tokenSecret;
        }

        public string this[string key]
        {
            // An unknown key gives null instead of throwing.
            get { return _params.TryGetValue(key, out var value) ? value : null; }
            set { _params[key] = value; }
        }

        /// <summary>
        /// Fresh nonce and timestamp, no signature yet.
        /// </summary>
        public void NewRequest()
        {
            _params["nonce"] = Guid.NewGuid().ToString("N");
            // Whole seconds since the Unix epoch in UTC, with the fraction cut off.
            _params["timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            _params.Remove("signature");
        }

        public string Sign(string url, string method)
        {
            _params.Remove("signature");
            // Only the stored values are signed, each renamed with the prefix, so "consumer_key"
            // becomes "oauth_consumer_key"; a query string in url takes no part in the signature.
            _params["signature"] = Signature(url, method, _params.Where(p => !p.Key.EndsWith("secret")).ToDictionary(p => "oauth_" + p.Key, p => p.Value),
                this["consumer_secret"], this["token_secret"]);
            return _params["signature"];
        }

        public string GenerateAuthzHeader(string url, string method)
        {
            NewRequest();
            Sign(url, method);
            // The signature is included in the header, because its key does not end in "secret".
            return "OAuth " + string.Join(", ", _params
                .Where(p => !string.IsNullOrEmpty(p.Value) && !p.Key.EndsWith("secret"))
                .OrderBy(p => p.Key)
                .Select(p => $"oauth_{p.Key}=\"{UrlEncode(p.Value)}\""));
        }

        /// <summary>
        /// HMAC-SHA1 over METHOD&amp;url&amp;sorted parameters; empty values and oauth_signature are left out.
        /// </summary>
        public static string Signature(string url, string method, IDictionary<string, string> oauthParams, string consumerSecret, string tokenSecret)
        {
            // Each pair is encoded before sorting, and the joined strings are compared ordinally,
            // as in "oauth_consumer_key=abc" before "oauth_nonce=...".
            string parameters = string.Join("&", oauthParams
                .Where(p => !string.IsNullOrEmpty(p.Value) && p.Key != "oauth_signature")
                .Select(p => UrlEncode(p.Key) + "=" + UrlEncode(p.Value))
                .OrderBy(p => p, StringComparer.Ordinal));
            string baseString = method.ToUpperInvariant() + "&" + UrlEncode(url.Split('?')[0]) + "&" + UrlEncode(parameters);
            // The key is the two encoded secrets joined by '&', so with no token secret a consumer
            // secret "abc" gives the key "abc&".
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(consumerSecret ?? "") + "&" + UrlEncode(tokenSecret ?? ""))))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes.
        /// </summary>
        public static string UrlEncode(string value)
        {
            const string unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                // Only ASCII letters, digits and -._~ pass through unchanged; a space becomes %20
                // and "é" becomes %C3%A9 from its two UTF-8 bytes.
                if (unreserved.IndexOf((char)b) >= 0) sb.Append((char)b);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

// Stand-in for the tax-free refund service (which can't be reached here): a loopback HTTP server that runs the
// three OAuth 1.0a legs, checks every HMAC-SHA1 signature with the consumer secret it was given, creates checks
// from the sales it receives, recovers them by code and serves their ticket / A4 documents.
// Start: mono TaxFreeService.exe <port> <consumer_key>:<consumer_secret> [...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace TaxFreeService
{
    public class TaxFreeServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> consumers;
        private readonly Dictionary<string, string> tokenSecrets = new Dictionary<string, string>();
        private readonly Dictionary<string, string> verifiers = new Dictionary<string, string>();
        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly Dictionary<string, Dictionary<string, object>> checks = new Dictionary<string, Dictionary<string, object>>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private long nextCheck = 1000000000000;

        public string BaseUrl { get; }

        public TaxFreeServer(int port, Dictionary<string, string> consumers)
        {
            this.consumers = consumers;
            BaseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public static void Main(string[] args)
        {
            var consumers = args.Skip(1).Select(a => a.Split(':')).ToDictionary(a => a[0], a => a[1]);
            using (var server = new TaxFreeServer(int.Parse(args[0]), consumers))
            {
                Console.WriteLine($"Tax-free service stand-in on {server.BaseUrl}");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); } catch { return; }
            listener.BeginGetContext(OnContext, null);
            int status = 200;
            byte[] reply;
            string contentType = "application/json";
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (checks) reply = Handle(context.Request, body, ref status, ref contentType);
            }
            catch (Exception e)
            {
                status = 400;
                reply = Encoding.UTF8.GetBytes(e.Message);
                contentType = "text/plain";
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private byte[] Handle(HttpListenerRequest request, string body, ref int status, ref string contentType)
        {
            string path = request.Url.AbsolutePath;
            string url = BaseUrl + path;
            // Authorizing a request token takes neither a signature nor a user step here: any
            // request token that has been issued gets a fresh verifier at once, whereas OAuth 1.0a
            // has the resource owner approve it first.
            if (path == "/api/v1.0/oauth1/authorize")
            {
                string token = Form(body)["oauth_token"];
                if (!tokenSecrets.ContainsKey(token)) return Refuse(ref status, 401, "unknown request token");
                verifiers[token] = NewToken();
                contentType = "application/x-www-form-urlencoded";
                return Encoding.ASCII.GetBytes("oauth_verifier=" + verifiers[token]);
            }
            if (path == "/api/v1.0/oauth1/request_token" || path == "/api/v1.0/oauth1/access_token")
            {
                var oauth = Form(body);
                bool access = path.EndsWith("access_token");
                if (!Verify(url, oauth, access)) return Refuse(ref status, 401, "invalid signature");
                if (access)
                {
                    if (!verifiers.TryGetValue(oauth["oauth_token"], out var verifier) || verifier != oauth["oauth_verifier"])
                        return Refuse(ref status, 401, "invalid verifier");
                    verifiers.Remove(oauth["oauth_token"]);
                    tokenSecrets.Remove(oauth["oauth_token"]);
                }
                string token = NewToken(), secret = NewToken();
                tokenSecrets[token] = secret;
                if (access) accessTokens.Add(token);
                contentType = "application/x-www-form-urlencoded";
                return Encoding.ASCII.GetBytes($"oauth_token={token}&oauth_token_secret={secret}");
            }

            var header = Header(request.Headers["Authorization"]);
            if (!header.ContainsKey("oauth_token") || !accessTokens.Contains(header["oauth_token"]) || !Verify(url, header, true))
                return Refuse(ref status, 401, "invalid signature");
            var data = json.Deserialize<Dictionary<string, object>>(body);
            switch (path)
            {
                case "/api/v1.0/create":
                case "/api/v1.0/create-advance":
                    var lines = data["check_lines"] as System.Collections.ArrayList;
                    if (lines == null || lines.Count == 0 || string.IsNullOrEmpty(data["invoice_number"] as string))
                        return Refuse(ref status, 400, "a check needs an invoice number and lines");
                    string code = (nextCheck++).ToString();
                    checks[code] = data;
                    return Json(path.EndsWith("advance") ? (object)new { code_ean128 = code } : CheckReply(code));
                case "/api/v1.0/recover":
                    string recover = (string)data["code_ean128"];
                    return checks.ContainsKey(recover) ? Json(CheckReply(recover)) : Refuse(ref status, 404, "unknown check");
                case "/api/v1.0/card-holder":
                    string holder = (string)data["code_ean128"];
                    if (!checks.ContainsKey(holder)) return Refuse(ref status, 404, "unknown check");
                    checks[holder]["card_holder"] = data["tourist_name"];
                    return Json(new { url = $"{BaseUrl}/card-holder/{holder}" });
                case "/api/v1.0/resources":
                    string[] key = ((string)data["key"]).Split('/');
                    if (key.Length != 2 || !checks.ContainsKey(key[1])) return Refuse(ref status, 404, "unknown resource");
                    contentType = "application/octet-stream";
                    return Document(key[1], checks[key[1]], key[0] == "a4");
            }
            return Refuse(ref status, 404, "not found");
        }

        private static object CheckReply(string code) =>
            new { code_ean128 = code, url_check_ticket = "ticket/" + code, url_check_a4 = "a4/" + code };

        private static byte[] Document(string code, Dictionary<string, object> check, bool a4)
        {
            var sb = new StringBuilder();
            sb.AppendLine(a4 ? "TAX FREE FORM (A4)" : "TAX FREE");
            sb.AppendLine($"Check {code} - invoice {check["invoice_number"]}");
            sb.AppendLine($"Tourist {check["tourist_name"]} {check["tourist_passport"]} {check["tourist_country"]}");
            if (a4) sb.AppendLine($"{check["tourist_street"]}, {check["tourist_city"]} - {check["tourist_email"]} {check["tourist_phone"]}");
            double total = 0, vat = 0;
            foreach (Dictionary<string, object> line in (System.Collections.ArrayList)check["check_lines"])
            {
                double lineTotal = Convert.ToDouble(line["total"]);
                total += lineTotal;
                vat += lineTotal - lineTotal / (1 + Convert.ToDouble(line["tax_percent"]) / 100);
                sb.AppendLine($"{line["quantity"]} x {line["name"]} {lineTotal:0.00}");
            }
            sb.AppendLine($"Total {total:0.00} VAT {vat:0.00}");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        private bool Verify(string url, Dictionary<string, string> oauth, bool withToken)
        {
            if (!oauth.TryGetValue("oauth_consumer_key", out var key) || !consumers.TryGetValue(key, out var consumerSecret)) return false;
            string tokenSecret = "";
            if (withToken && (!oauth.ContainsKey("oauth_token") || !tokenSecrets.TryGetValue(oauth["oauth_token"], out tokenSecret))) return false;
            // The base string signs only the parameters of the body form or of the Authorization
            // header, without oauth_signature and without any empty value, and it always names
            // POST whatever method the request used; RFC 5849 signs the request's own method,
            // keeps empty values and also counts query parameters.
            string parameters = string.Join("&", oauth.Where(p => p.Key != "oauth_signature" && p.Value != "")
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
            string baseString = "POST&" + Encode(url) + "&" + Encode(parameters);
            // HMAC-SHA1 is used whatever oauth_signature_method the request names, and
            // oauth_timestamp and oauth_nonce are never checked; RFC 5849 signs with the method
            // the request names.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret))))
                return oauth.TryGetValue("oauth_signature", out var signature)
                    && signature == Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        }

        private static string Encode(string value) =>
            string.Concat(Encoding.UTF8.GetBytes(value).Select(b => char.IsLetterOrDigit((char)b) && b < 128 || "-._~".IndexOf((char)b) >= 0 ? ((char)b).ToString() : "%" + b.ToString("X2")));

        private static Dictionary<string, string> Form(string body) =>
            body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]));

        private static Dictionary<string, string> Header(string header)
        {
            if (header == null || !header.StartsWith("OAuth ")) return new Dictionary<string, string>();
            // Every header parameter goes into the signature check, realm included, while RFC 5849
            // leaves realm out of the signed parameters.
            return header.Substring(6).Split(',').Select(p => p.Trim().Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Trim('"')));
        }

        private static string NewToken() => Guid.NewGuid().ToString("N");

        private byte[] Json(object value) => Encoding.UTF8.GetBytes(json.Serialize(value));

        private static byte[] Refuse(ref int status, int code, string message)
        {
            status = code;
            return Encoding.UTF8.GetBytes(message);
        }

        public void Dispose() => listener.Close();
    }
}

/*
 * Wraps a payment terminal's HTTP API. Each operation builds a path from the base and method
 * constants and sends it through SendRequest. It then turns the deserialized reply into a bool
 * plus out values. SendRequest is the single route to the shared ZSHttpClient: it blocks on the
 * client's async GET or POST and turns any exception into a false result carrying the message. An
 * operation fails both when transport fails and when the device answers with a result code other
 * than the one that operation treats as success. No order of calls between operations is enforced.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.AccessControl;
using System.Security.Cryptography;
using Bravanor.Commons;

namespace Bravanor.TPAs.Comercia
{
    internal class ComerciaService
    {
        private const string PROTOCOL = "http://";
        private const string PORT = "2000";
        private const string TRANSACTIONS = "/v1/transactions/";
        private const string DEVICE = "/v1/device/";
        private const string REPORTING = "/v1/reporting/";

        private const string PAYMENT_METHOD = "payment";
        private const string LAST_METHOD = "last";
        /// <summary>
        /// Carries its own query string, so the status call goes to "/v1/device/info?filter=MID".
        /// </summary>
        private const string STATUS_METHOD = "info?filter=MID";
        private const string REFUND_METHOD = "refund";
        private const string CLOSURE_METHOD = "closure";

        private ZSHttpClient _client;


        public ComerciaService(string apiUrl, Serilog.ILogger logger)
        {
            // The TLS flag is derived from PROTOCOL, which contains no "https", so it evaluates to
            // false.
            _client = new ZSHttpClient(PROTOCOL + apiUrl + ":" + PORT, logger, (PROTOCOL.ToLower().Contains("https")));
        }

        public HttpRequestHeaders GetRequestHeaders()
        {
            // Every call builds a fresh header collection holding only the X-SOURCE header.
            HttpRequestHeaders request = new HttpClient().DefaultRequestHeaders;
            request.Add("X-SOURCE", "COMERCIA");

            return request;
        }

        /// <summary>
        /// Returns true only when a non-null object was deserialized. msgError takes the client's
        /// LastError even when the call succeeds.
        /// </summary>
        public bool SendRequest<T>(HttpMethod method, string endpoint, object body, out T obj, out string msgError)
        {
            msgError = string.Empty;

            try
            {
                HttpRequestHeaders headers = GetRequestHeaders();

                // Only "GET" and "POST" are dispatched; any other verb leaves obj at default and
                // returns false.
                switch (method.ToString())
                {
                    case "GET":
                        {
                            obj = _client.GetRequest<T>(endpoint, headers).Result;
                            msgError = _client.LastError;
                        }
                        break;
                    case "POST":
                        {
                            // The body is serialized with default Json.NET settings, so request
                            // classes without attributes go out with their C# property names, such
                            // as "OrderId".
                            obj = _client.PostRequest<T>(endpoint, JsonConvert.SerializeObject(body), headers).Result;
                            msgError = _client.LastError;
                        }
                        break;
                    default:
                        obj = default(T);
                        break;
                }

                return obj != null;
            }
            catch (Exception ex)
            {
                // The exception message is also written back into the client's LastError, so later
                // readers of LastError see it.
                _client.LastError = ex.Message;
                obj = default(T);
                msgError = ex.Message;
                return false;
            }
        }

        public bool Init(string user, string password, out string msgError)
        {
            ComerciaLogin? login = new(user, password);
            ComerciaBaseResponse? response;
            //ENSURE CURRENT FUNCIONALITY
            ComerciaBaseResponse? nullbody = null;

            // The request carries a null body, and success requires ResultCode 1000, unlike the
            // other operations, which expect 0.
            if (SendRequest(HttpMethod.Post, DEVICE + "init", nullbody, out response, out msgError))
            {
                msgError = response.ResultMessage;
                return (response.ResultCode == 1000);
            }

            return false;
        }

        public bool GetStatus(out string msgError)
        {
            msgError = string.Empty;
            ComerciaBaseResponse obj = null;

            try
            {
                if (SendRequest(HttpMethod.Get, DEVICE + STATUS_METHOD, null, out obj, out msgError))
                {
                    msgError = obj.ResultMessage;
                    return obj.ResultCode == 0;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }

        public bool Payment(decimal amount, string description, out string id, out string msgError, out bool signature)
        {
            id = string.Empty;
            msgError = string.Empty;
            signature = false;

            try
            {
                bool success = false;
                // The order id is a random number from 0 to 99,999,999 as an unpadded decimal
                // string; a draw of 4521 is sent as "4521".
                ComerciaPaymentRequest request = new(new Random().Next(100000000).ToString(), amount, description);

                ComerciaPaymentResponse? response;

                if (SendRequest(HttpMethod.Post, TRANSACTIONS + PAYMENT_METHOD, request, out response, out msgError))
                {
                    if (response != null)
                    {
                        // Success needs all three: ResultCode 0, a ticket, and ticket Status "0".
                        // A null Status throws inside Equals and is caught below as a failure.
                        success = ((response.ResultCode == 0) && (response.Ticket != null) && (response.Ticket.Status.Equals("0")));
                        
                        if (success)
                        {
                            id = response.Ticket.Id;
                            signature = response.Ticket.SignatureIndicator == 1;
                        }
                        else
                            msgError = response.ResultMessage;
                    }

                    return success;
                }

                // Reached only when no response object came back, so the transport error is taken
                // from the client.
                msgError = _client.LastError;
                signature = false;
                return false;
            }
            catch(Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }

        public bool LastTransaction(string id, out string transactionData, out bool signature, out string msgError)
        {
            msgError = string.Empty;
            transactionData = null;
            signature = false;

            ComerciaPaymentResponse? obj = null;

            try
            {
                if (SendRequest(HttpMethod.Get, TRANSACTIONS + LAST_METHOD, null, out obj, out msgError))
                {
                    // The returned "transaction data" is just the ticket id from the device's last
                    // transaction. A missing ticket throws and is caught below.
                    transactionData = obj.Ticket.Id; //OK
                    signature = obj.Ticket.SignatureIndicator == 1;
                    
                    return true;
                }
                else
                {
                    if(obj != null)
                    {
                        msgError = obj.ResultMessage;
                    }
                     
                    return false;
                }
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }

        public bool Refund(decimal amount, string transactionId, string description, out string msgError)
        {
            msgError = string.Empty;
            ComerciaPaymentResponse? obj = null;

            try
            {
                // The original transaction id is sent in the OrderId field of a payment request
                // body.
                if (SendRequest(HttpMethod.Post, TRANSACTIONS + REFUND_METHOD, new ComerciaPaymentRequest(transactionId, amount, description), out obj, out msgError))
                {
                    bool success = ((obj.ResultCode == 0) && (obj.Ticket != null) && (obj.Ticket.Status.Equals("0")));

                    if (!success)
                    {
                        msgError = obj.ResultMessage;
                    }

                    return success;
                }
                return false;
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Success requires a closure body with ResultCode 0.
        /// </summary>
        public bool Closure(out string msgError)
        {
            msgError = string.Empty;
            ComerciaClosureResponse? obj = null;

            try
            {
                if (!SendRequest(HttpMethod.Get, REPORTING + CLOSURE_METHOD, null, out obj, out msgError))
                    return false;
                // The device's message replaces any transport text even on success; the closure
                // Report is not read.
                msgError = obj.ResultMessage;
                return obj.ResultCode == 0;
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }
    }
}

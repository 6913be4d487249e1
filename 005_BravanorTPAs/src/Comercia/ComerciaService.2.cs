/*
 * Wraps a payment terminal's local HTTP JSON API for device login, status, payment,
 * last-transaction lookup, refund and closure. Each operation builds its route from the path
 * constants and hands a request object to SendRequest. SendRequest serializes the object with
 * Newtonsoft.Json, sends it through the shared ZSHttpClient, and the operation then reads result
 * codes from the deserialized response. Every operation returns a bool and reports its text
 * through an out msgError, and exceptions become false plus the exception message. The client's
 * LastError is the only shared state; SendRequest copies it after each call and overwrites it when
 * it catches an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Bravanor.Commons;
using Bravanor.TPAs.Comercia.lib;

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
        private const string STATUS_METHOD = "info?filter=MID";
        private const string REFUND_METHOD = "refund";
        private const string CLOSURE_METHOD = "closure";

        private ZSHttpClient _client;

        public ComerciaService(string apiUrl, Serilog.ILogger logger)
        {
            _client = new ZSHttpClient(PROTOCOL + apiUrl + ":" + PORT, logger, PROTOCOL.ToLower().Contains("https"));
        }

        /// <summary>
        /// Returns the default header collection of a newly created HttpClient with one X-SOURCE
        /// header added. A new collection is fetched for every request, so the header is never
        /// added twice to the same collection.
        /// </summary>
        public HttpRequestHeaders GetRequestHeaders()
        {
            var defaultRequestHeaders = new HttpClient().DefaultRequestHeaders;
            defaultRequestHeaders.Add("X-SOURCE", "COMERCIA");
            return defaultRequestHeaders;
        }

        /// <summary>
        /// Dispatches on the verb name: only GET and POST send a request, and any other verb leaves
        /// obj at its default. The result only checks that a non-null object came back. For a
        /// reference-type T, a null deserialization returns false even when msgError is empty, and
        /// a non-null one returns true even if LastError holds text.
        /// </summary>
        public bool SendRequest<T>(HttpMethod method, string endpoint, object body, out T obj, out string msgError)
        {
            msgError = string.Empty;
            try
            {
                var defaultRequestHeaders = GetRequestHeaders();
                switch (method.ToString())
                {
                    case "GET":
                        obj = _client.GetRequest<T>(endpoint, defaultRequestHeaders);
                        msgError = _client.LastError;
                        break;
                    case "POST":
                        // POST bodies are sent as JSON text, while GET requests ignore the body
                        // argument.
                        obj = _client.PostRequest<T>(endpoint, JsonConvert.SerializeObject(body),
                            defaultRequestHeaders);
                        msgError = _client.LastError;
                        break;
                    default:
                        obj = default(T);
                        break;
                }

                return obj != null;
            }
            catch (Exception ex)
            {
                // The exception text is also stored on the client, so later reads of LastError,
                // such as in Payment, see the same message.
                _client.LastError = ex.Message;
                obj = default(T);
                msgError = ex.Message;
                return false;
            }
        }

        public bool Init(string user, string password, out string msgError)
        {
            var comerciaLogin = new ComerciaLogin(user, password);
            ComerciaBaseResponse responseData = null;
            // Login succeeds only on result code 1000, unlike the other operations, which expect
            // 0. On any response, msgError carries the device's result message.
            if (SendRequest(HttpMethod.Post, DEVICE + "init", comerciaLogin, out responseData, out msgError))
            {
                msgError = responseData.ResultMessage;
                return responseData.ResultCode == 1000;
            }

            return false;
        }

        public bool GetStatus(out string msgError)
        {
            msgError = string.Empty;
            ComerciaBaseResponse responseData = null;
            try
            {
                if (SendRequest(HttpMethod.Get, DEVICE + "info?filter=MID", null, out responseData, out msgError))
                {
                    msgError = responseData.ResultMessage;
                    return responseData.ResultCode == 0;
                }

                return false;
            }
            catch (Exception e)
            {
                msgError = e.Message;
                return false;
            }
        }

        public bool Payment(decimal amount, string description, out string id, out string msgError,
            out bool signature)
        {
            id = string.Empty;
            msgError = string.Empty;
            signature = false;
            try
            {
                bool success = false;
                // The first argument is a random reference from 0 to 99,999,999 as a decimal
                // string. Refund puts the original transaction id in the same position.
                var request = new ComerciaPaymentRequest(new Random().Next(100000000).ToString(),
                    amount, description);
                ComerciaPaymentResponse responseData = null;
                if (SendRequest(HttpMethod.Post, TRANSACTIONS + PAYMENT_METHOD, request, out responseData,
                        out msgError))
                {
                    if (responseData != null)
                    {
                        // A payment succeeds only when the result code is 0, a ticket is present
                        // and its status text is "0". For example, result code 0 with ticket
                        // status "1" fails and returns the device's result message.
                        success = responseData.ResultCode == 0 && responseData.Ticket != null &&
                                  responseData.Ticket.Status.Equals("0");
                        if (success)
                        {
                            id = responseData.Ticket.Id;
                            // A SignatureIndicator of 1 sets signature to true, and any other
                            // value leaves it false.
                            signature = responseData.Ticket.SignatureIndicator == 1;
                        }
                        else
                        {
                            msgError = responseData.ResultMessage;
                        }
                    }

                    return success;
                }

                // When no response object came back, the error text is taken from the client's
                // LastError.
                msgError = _client.LastError;
                signature = false;
                return false;
            }
            catch (Exception e)
            {
                msgError = e.Message;
                return false;
            }
        }

        public bool LastTransaction(string id, out string transactionData, out bool signature, out string msgError)
        {
            msgError = string.Empty;
            transactionData = null;
            signature = false;
            ComerciaPaymentResponse responseData = null;
            try
            {
                if (SendRequest(HttpMethod.Get, TRANSACTIONS + LAST_METHOD, null, out responseData, out msgError))
                {
                    // On success, only the last ticket's id and its signature flag are passed
                    // back.
                    transactionData = responseData.Ticket.Id;
                    signature = responseData.Ticket.SignatureIndicator == 1;
                    return true;
                }

                if (responseData != null)
                {
                    msgError = responseData.ResultMessage;
                }

                return false;
            }
            catch (Exception e)
            {
                msgError = e.Message;
                return false;
            }
        }

        public bool Refund(decimal amount, string transactionId, string description, out string msgError)
        {
            msgError = string.Empty;
            ComerciaPaymentResponse responseData = null;
            try
            {
                if (SendRequest(HttpMethod.Post, TRANSACTIONS + REFUND_METHOD, new ComerciaPaymentRequest(transactionId, amount, description), out responseData,
                        out msgError))
                {
                    // Uses the same success rule as Payment: result code 0, a ticket, and ticket
                    // status "0".
                    var success = responseData.ResultCode == 0 && responseData.Ticket != null &&
                                  responseData.Ticket.Status.Equals("0");
                    if (!success)
                    {
                        msgError = responseData.ResultMessage;
                    }

                    return success;
                }

                return false;
            }
            catch (Exception e)
            {
                msgError = e.Message;
                return false;
            }
        }

        public bool Closure(out string msgError)
        {
            msgError = string.Empty;
            ComerciaClosureResponse responseData = null;
            try
            {
                // Returns true whenever any response deserializes, without inspecting its result
                // code.
                return SendRequest(HttpMethod.Get, REPORTING + CLOSURE_METHOD, null, out responseData, out msgError);
            }
            catch (Exception e)
            {
                msgError = e.Message;
                return false;
            }
        }
    }
}

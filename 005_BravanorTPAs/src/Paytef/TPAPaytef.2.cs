/*
 * Drives a Paytef pinpad through its local HTTP service on port 8887 of the device and reports
 * each step through the shared terminal state. Purchase checks pinpad status, starts a transaction
 * with a random reference, then calls Poll, which repeats transaction/poll until the reported
 * status is finished. Refund follows the same start-and-poll path without the status check,
 * pointing at the earlier operation by number. Approval, failure, signature and connection
 * outcomes become Success, Failure or Processing calls with texts from the language pack.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Serilog;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Paytef
{
    public class TPAPaytef : BaseAPITPA
    {
        private string _baseUrl;
        private string _languageCode;
        private ZSHttpClient _client;
        private TPALanguagePack _languagePack;

        public TPAPaytef(TPARequestPaytef request, ITPAState state) :
            base(TPAModelEnum.PAYTEF)
        {
            _state = state;
            // Plain http on the fixed port 8887 of DeviceIP; every endpoint below is relative to
            // this base.
            _baseUrl = "http://" + request.DeviceIP + ":8887";
            _languageCode = request.LanguageCode;
            _client = new ZSHttpClient(_baseUrl, _logger, false);
            _languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(_languageCode, "");
        }

        /// <summary>
        /// Repeats the poll request until the status reads finished or the client returns null. Any
        /// exception is logged and ends polling, and the last response received is returned, which
        /// may be null or not yet finished.
        /// </summary>
        public PaytefPollResponse Poll()
        {
            PaytefPollResponse response = null;
            PaytefBaseRequest request = new PaytefBaseRequest();
            try
            {
                do
                {
                    response =
                       _client.PostRequest<PaytefPollResponse>("transaction/poll", JsonConvert.SerializeObject(request), null);

                    // wait for 1s if the transaction status is not finished
                    if (response != null && response.Result == null && !response.Info.TransactionStatus.Equals("finished", StringComparison.OrdinalIgnoreCase))
                    {
                        Thread.Sleep(1000);
                    }
                } while (response != null && !response.Info.TransactionStatus.Equals("finished", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONPOLL==" + ex.Message);
            }

            return response;
        }

        public override void Purchase(int cents)
        {
            // A new Random per call yields a reference from 0 to 99,999,999, sent as text.
            Random r = new Random();

            _state.Processing(_languagePack.PAYMENT);
            // Start transaction
            PaytefTransactionRequest request = new PaytefTransactionRequest
            {
                RequestedAmount = cents,
                TransactionReference = r.Next(100000000).ToString()
            };

            // The pinpad must be reachable first; GetStatus has already posted its own state
            // message, and this Failure follows it with TPA_ERROR.
            if (!GetStatus())
            {
                _state.Failure(_languagePack.TPA_ERROR);
                return;
            }

            try
            {
                PaytefTransactionResponse response =
                     _client.PostRequest<PaytefTransactionResponse>("transaction/start", JsonConvert.SerializeObject(request), null);

                // Success is judged by the client's last HTTP status, not by the response object,
                // and Info.Started must also be true before polling begins.
                if (_client.LastCode == System.Net.HttpStatusCode.OK)
                {
                    if (response.Info.Started)
                    {
                        _state.Processing(_languagePack.WAIT_TPA);

                        PaytefPollResponse pollResponse = Poll();
                        // A null poll result is reported as a Failure with the TPA error text.
                        if (pollResponse != null)
                        {
                            // Approved with Failed false counts as success, and a signature
                            // requirement still counts as success but shows SIGNATURE_NEEDED.
                            // Anything else reports the terminal's ResultText after the ERROR
                            // prefix.
                            if (pollResponse.Result.Approved && !pollResponse.Result.Failed)
                            {
                                if (pollResponse.Result.NeedsSignature)
                                {
                                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                                }
                                else
                                {
                                    _state.Success(_languagePack.SUCCESS);
                                }
                            }
                            else
                            {
                                _logger.Information("==ERROR_ONPURCHASE==" + pollResponse.Result.ResultText);
                                _state.Failure($"{_languagePack.ERROR}: {pollResponse.Result.ResultText}");
                            }
                        }
                        else
                        {
                            _state.Failure(_languagePack.TPA_ERROR);
                        }
                    }
                    else
                    {
                        _state.Failure(_languagePack.TPA_ERROR);
                    }
                }
                else
                {
                    _logger.Information("==EXCEPTION_ONPURCHASE==" + _client.LastError);
                    _state.Failure($"{_languagePack.TPA_ERROR}: {_client.LastError}");
                }
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
                _state.Failure($"{_languagePack.TPA_ERROR}: {ex.Message}");
            }
        }

        /// <summary>
        /// Starts a new transaction whose OperationDetails points at the earlier operation; no
        /// GetStatus check is made first.
        /// </summary>
        public override void Refund(string reference, int returnAmountCents)
        {
            _state.Processing(_languagePack.REFUND);
            Random r = new Random();

            string transaction_reference = r.Next(100000000).ToString();
            int originalTransactionReference;

            PaytefRefundRequest request = new PaytefRefundRequest
            {
                OperationDetails = new PayTefOperationDetails
                {
                    PreviousOperationNumber = int.TryParse(reference, out originalTransactionReference) ? originalTransactionReference : 0
                },
                RequestedAmount = returnAmountCents,
                TransactionReference = transaction_reference
            };

            try
            {
                PaytefTransactionResponse response =
                   _client.PostRequest<PaytefTransactionResponse>("transaction/start", JsonConvert.SerializeObject(request), null);

                if (_client.LastCode == System.Net.HttpStatusCode.OK)
                {
                    if (response.Info.Started)
                    {
                        _state.Processing(_languagePack.WAIT_TPA);
                        PaytefPollResponse pollResponse = Poll();
                        if (pollResponse != null)
                        {
                            // Unlike in Purchase, the failure text here is the terminal's
                            // ResultText alone, without the ERROR prefix, and NeedsSignature is
                            // not checked.
                            if (pollResponse.Result.Approved && !pollResponse.Result.Failed)
                            {
                                _state.Success(_languagePack.SUCCESS);
                            }
                            else
                            {
                                _logger.Information("==ERROR_ONREFUND==" + pollResponse.Result.ResultText);
                                _state.Failure(pollResponse.Result.ResultText);
                            }
                        }
                    }
                    else
                    {
                        _state.Failure(_languagePack.TPA_ERROR);
                    }
                }
                else
                {
                    _logger.Information("==EXCEPTION_ERROR_ONREFUND==" + _client.LastError);
                    _state.Failure($"{_languagePack.TPA_ERROR}: {_client.LastError}");
                }
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);
                _state.Failure($"{_languagePack.TPA_ERROR}: {ex.Message}");
            }
        }

        /// <summary>
        /// Get TPA connection status
        /// </summary>
        protected bool GetStatus(bool onlyActivate = false)
        {
            // The pinpad counts as activated only when the datacenter message is exactly OK, at
            // least one pinpad is listed and the first pinpad's status does not contain
            // disconnected; other pinpads are not checked. Each outcome also posts a state
            // message: Processing with IN_SERVICE, or Failure with OUT_OF_SERVICE or TPA_ERROR.
            bool tpaActivated = false;
            // The status request carries the configured language code.
            PaytefLanguageRequest request = new PaytefLanguageRequest(_languageCode);
            try
            {
                PaytefStatusResponse response =
                      _client.PostRequest<PaytefStatusResponse>("pinpad/status", JsonConvert.SerializeObject(request), null);

                if (_client.LastCode == System.Net.HttpStatusCode.OK)
                {
                    tpaActivated = (response.Result.DatacenterMessage.Equals("OK") &&
                                        response.Result.Pinpads.Length != 0) &&
                                        !response.Result.Pinpads[0].Status.Contains("disconnected");
                    if (!tpaActivated)
                    {
                        _state.Failure(_languagePack.OUT_OF_SERVICE);
                        _logger.Information("==NOTIFY_OUT_OF_SERVICE==" +
                            "datacenterMessage: " + response.Result.DatacenterMessage + " " +
                            "pinpadStatus: " + (response.Result.Pinpads.Length != 0 ? response.Result.Pinpads[0].Status : string.Empty));
                    }
                    else
                    {
                        _state.Processing(_languagePack.IN_SERVICE);
                        _logger.Information("==NOTIFY_IN_SERVICE==");
                    }
                }
                else
                {
                    _logger.Information("==EXCEPTION_ONGETSTATUS== " + _client.LastError);
                    _state.Failure($"{_languagePack.TPA_ERROR}{_client.LastError}");
                }
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONGETSTATUS== " + ex.Message);
                _state.Failure($"{_languagePack.TPA_ERROR} : {ex.Message}");
            }
            // Also false on an HTTP failure or an exception, not only on an inactive pinpad.
            return tpaActivated;
        }
    }
}

/*
 * Takes a Paybyrd card payment. Purchase turns cents into a decimal amount and starts the payment
 * through PaybyrdService. It then polls the transaction status until a final state is reached or
 * the rounds run out, and reports the result to ITPAState. Status checks block on the service's
 * task and on Thread.Sleep, so the calling thread is held for the whole wait.
 */
namespace Bravanor.TPAs.Paybyrd
{
    using Bravanor.TPAs.Model;
    using System;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    public class TPAPaybyrd : BaseAPITPA
    {       
        private readonly PaybyrdService _service;

        public TPAPaybyrd(TPARequestPaybyrd request, ITPAState state) : base(TPAModelEnum.PAYBYRD)
        {
            _state = state;
            _service = new PaybyrdService(request.SerNum, request.Loja, request.NumPosto, request.TerminalSerialNumber, request.ApiKey, _logger);
        }

        public override async Task Purchase(int cents)
        {
            try
            {
                // The cast comes before the division, so the division is decimal, not integer:
                // 1299 gives 12.99 rather than 12.
                decimal amount = (decimal)cents / 100;

                _state.Processing("COMUNICAÇÃO");
                var response = await _service.Payment(amount);
                var attempts = 0;
                bool completed = false;

                if (response != null && response.Content != null && response.Content.ServiceResponse != null)
                {
                    PaybyrdStatusResponse? statusResponse = null;
                    // After this first check, the loop checks again, adding one to attempts and
                    // sleeping five seconds after each check. It stops at a final status or after
                    // 8 rounds, so there are up to nine checks, and each check may itself make
                    // four requests.
                    var completedAtFirstTime = VerifyStatus(response.Content.ServiceResponse.TransactionId, out statusResponse);
                    if (!completedAtFirstTime)
                    {
                        do
                        {
                            completed = VerifyStatus(response.Content.ServiceResponse.TransactionId, out statusResponse);
                            attempts++;
                            Thread.Sleep(5000);
                            continue;
                        } while (!completed && attempts < 8);
                    }

                    // Success is judged on the last check alone. statusResponse is null when that
                    // check got no answer, which leads to the failure branch.
                    if (statusResponse != null && string.Equals(statusResponse?.Content?.ServiceResponse?.Status, "SUCCESS", StringComparison.OrdinalIgnoreCase))
                    {
                        _state.SetContent(statusResponse.Content.ServiceResponse.TransactionId.ToString()).Success("PAGAMENTO EFETUADO");
                        return;
                    }
                    else
                    {
                        // attempts reaches 8 only when the loop ran all its rounds. Otherwise the
                        // last status description is appended, or nothing when there is none.
                        if (attempts >= 8)
                        {
                            _state.Failure("PAGAMENTO NÃO EFETUADO - TIMEOUT");
                            return;
                        }
                        else
                            _state.Failure("PAGAMENTO NÃO EFETUADO - " + statusResponse?.Content?.ServiceResponse?.Description);
                    }
                }
                else
                {
                    _state.Failure("PAGAMENTO NÃO EFETUADO");
                }
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive code BYRD200 counts.
        /// </summary>
        private bool ValidateRefundStatus(PaybyrdRefundResponseContentService content)
        {
            return content.Code == "BYRD200";
        }



        /// <summary>
        /// Takes the completion flag from VerifyStatusDescription and discards its return value, so
        /// a null service answer counts as not completed. An answer missing Content,
        /// ServiceResponse or Status throws here.
        /// </summary>
        private bool VerifyStatus(string transactionId, out PaybyrdStatusResponse? statusResponse)
        {
            var status = false;

            statusResponse = null;
            var response = _service.GetTransactionStatus(transactionId).Result;
            if (response != null)
            {
                VerifyStatusDescription(response.Content.ServiceResponse.Status.ToUpper(), out status);

                statusResponse = response;
            }

            return status;
        }

        /// <summary>
        /// The return says the payment has not failed, while operationCompleted says polling may
        /// stop. PROCESSING and PENDINGMERCHANTACTION give true/false, SUCCESS gives true/true, and
        /// DENIED, CANCELED, ERROR or any unknown status give false/true.
        /// </summary>
        private bool VerifyStatusDescription(string status, out bool operationCompleted)
        {
            switch (status.ToUpper())
            {
                case "PROCESSING":
                case "PENDINGMERCHANTACTION":
                    {
                        operationCompleted = false;
                        return true;
                    }
                case "SUCCESS":
                    {
                        operationCompleted = true;
                        return true;
                    }
                case "DENIED":
                case "CANCELED":
                case "ERROR":
                    {
                        operationCompleted = true;
                        return false;
                    }
                default:
                    {
                        operationCompleted = true;
                        return false;
                    }
            }
        }

        /// <summary>
        /// As an async method, the exception ends up in the returned task.
        /// </summary>
        public override async Task Refund(string reference, int returnAmountCents)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Drives a card terminal through the gateway service for purchases and refunds, reporting progress
 * and outcome to the injected ITPAState. Each operation converts cents to a decimal amount, marks
 * the state as processing and sends the request. It then reads the status through VerifyStatus and
 * polls, with five-second pauses, until a final status or a read limit. Exceptions in either
 * operation are reported as a connection failure carrying the exception message.
 */
using Newtonsoft.Json;
using System;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.SaltPay
{
    public class TPASaltPay : BaseAPITPA
    {
        private readonly SaltPayService _service;

        /// <summary>
        /// The base constructor runs before this body, so the service receives whatever logger
        /// BaseAPITPA has placed in _logger.
        /// </summary>
        public TPASaltPay(TPARequestSaltPay request, ITPAState state) : base(TPAModelEnum.SALTPAY)
        {
            this._state = state;
            this._service = new SaltPayService(request.SerNum, request.Loja, request.NumPosto, request.TerminalSerialNumber, request.ApiKey, request.StoreId, this._logger);
        }

        public async override Task Purchase(int cents)
        {
            try
            {
                // Decimal division keeps the fraction, so 1250 cents become 12.50.
                decimal amount = Convert.ToDecimal(cents) / 100;
                this._state.Processing("COMUNICAÇÃO");
                var transactionData = await this._service.Payment(amount);
                // Only a reply with content and a service response counts as accepted; anything
                // else goes to the branch that parses StatusMessage.
                if (transactionData != null && transactionData.Content != null && transactionData.Content.ServiceResponse != null)
                {
                    var transactionStatus = await this.VerifyStatus(transactionData.Content.TransactionId);
                    if (transactionStatus != null && transactionStatus.OperationCompleted)
                    {
                        this._logger.Information("==PURCHASE==SUCCESS==" + JsonConvert.SerializeObject(transactionData));
                        this._state.SetContent(transactionData.Content.TransactionId).Success("PAGAMENTO EFETUADO");
                    }
                    else
                    {
                        // Polls up to eight times. Each pass runs VerifyStatus and then blocks the
                        // thread for five seconds, even after the last read, so the loop can take
                        // 40 seconds plus query time.
                        bool cycle = false;
                        int cntReads = 0;
                        SaltPayStatusResponse? transactionStatus2 = null;
                        while (!cycle && cntReads < 8)
                        {
                            transactionStatus2 = await this.VerifyStatus(transactionData.Content.TransactionId);
                            cycle = transactionStatus2 != null && transactionStatus2.OperationCompleted;
                            cntReads++;
                            Thread.Sleep(5000);

                            this._logger.Information("==PURCHASE==VERIFY_STATUS==" + transactionStatus2?.StatusMessage);
                        }
                        if (transactionStatus2 != null)
                        {
                            // The verdict comes from Content.Status matched exactly against
                            // "SUCCESSFUL", not from the completion flag, so a final status of any
                            // other kind fails.
                            if (transactionStatus2?.Content?.Status == "SUCCESSFUL")
                            {
                                this._logger.Information("==PURCHASE==SUCCESS==" + JsonConvert.SerializeObject(transactionStatus2));
                                // On this path the stored reference comes from the status reply's
                                // ServiceResponse.TransactionId.
                                this._state.SetContent(transactionStatus2.Content.ServiceResponse.TransactionId).Success("PAGAMENTO EFETUADO");
                            }
                            else
                            {
                                this._logger.Error("==PURCHASE==ERROR==" + JsonConvert.SerializeObject(transactionStatus2));
                                this._state.Failure("PAGAMENTO NÃO EFETUADO");
                            }
                        }
                        else
                        {
                            this._logger.Error("==PURCHASE==GENERAL=ERROR==");
                            this._state.Failure("PAGAMENTO NÃO EFETUADO");
                        }
                    }
                }
                else
                {
                    // Treats StatusMessage as JSON in the gateway's error shape. If it holds at
                    // least one error, that error's message is shown; otherwise the raw text is
                    // shown.
                    SaltPayResponseError spErr = JsonConvert.DeserializeObject<SaltPayResponseError>(transactionData.StatusMessage);
                    if(spErr != null && spErr.Response?.Content?.Errors?.Any() == true)
                    {
                        this._state.Failure(spErr.Response.Content.Errors[0].Message.ToString());
                    }
                    else
                    {
                        this._state.Failure(transactionData.StatusMessage);
                    }
                    
                    this._logger.Information("==PURCHASE==ERROR==" + JsonConvert.SerializeObject(transactionData));
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("==EXCEPTION_ONPURCHASE==" + ex.Message);
                this._state.Failure($"ERRO DE LIGAÇÃO AO TPA: {ex.Message}");
            }
        }
        /// <summary>
        /// When a reply arrives, sets OperationCompleted from ServiceResponse.Status through
        /// VerifyStatusDescription, ignoring that method's return flag. A null reply is passed
        /// through as is.
        /// </summary>
        private async Task<SaltPayStatusResponse?> VerifyStatus(string transactionId)
        {
            bool operationCompleted = false;
            var transactionStatus = await this._service.GetTransactionStatus(transactionId);
            if (transactionStatus != null)
            {
                VerifyStatusDescription(transactionStatus.Content.ServiceResponse.Status.ToUpper(), out operationCompleted);
                transactionStatus.OperationCompleted = operationCompleted;
            }
            return transactionStatus;
        }
        /// <summary>
        /// Matches case-insensitively. The return value tells whether the status is known and not a
        /// failure, and operationCompleted tells whether it is final. "PENDINGMERCHANTACTION" and
        /// "IN_PROGRESS" give true and false; "SUCCESS" and "SUCCESSFUL" give true and true;
        /// "DENIED", "CANCELLED", "ERROR" or any other word give false and true.
        /// </summary>
        private bool VerifyStatusDescription(string status, out bool operationCompleted)
        {
            switch (status.ToUpper())
            {
                case "PENDINGMERCHANTACTION":
                case "IN_PROGRESS":
                    operationCompleted = false;
                    return true;
                case "SUCCESS":
                case "SUCCESSFUL":
                    operationCompleted = true;
                    return true;
                case "DENIED":
                case "CANCELLED":
                case "ERROR":
                    operationCompleted = true;
                    return false;
                default:
                    operationCompleted = true;
                    return false;
            }
        }
        /// <summary>
        /// A refund counts as successful only when the reply's code equals one fixed code string
        /// exactly.
        /// </summary>
        private bool ValidateRefundStatus(SaltPayRefundResponseContentService? content)
        {
            return content.Code == "BYRD200";
        }
        public async override Task Refund(string reference, int returnAmountCents)
        {
            try
            {
                decimal amount = Convert.ToDecimal(returnAmountCents) / 100;
                this._state.Processing("COMUNICAÇÃO");
                var transactionData = await this._service.Refund(reference, amount);
                if (transactionData != null && transactionData.Content != null && transactionData.Content.ServiceResponse != null)
                {
                    SaltPayStatusResponse? transactionStatus = null;
                    Thread.Sleep(5000);
                    if (this.ValidateRefundStatus(transactionData.Content.ServiceResponse))
                    {
                        this._state.Success("DEVOLUÇÃO EFETUADA");
                    }
                    else
                    {
                        // This maps the outer Content.Status. A failure or unknown status, or a
                        // blank service transaction id, ends the refund as failed without polling.
                        var isResponseSaved = this.VerifyStatusDescription(transactionData.Content.Status, out var isFinal);

                        if (string.IsNullOrWhiteSpace(transactionData.Content.ServiceResponse.TransactionId) ||
                            !isResponseSaved)
                        {
                            this._state.Failure("DEVOLUÇÃO NÃO EFETUADA");
                            return;
                        }

                        // The refund counts as done when the code check passes or the status maps
                        // to a final state.
                        transactionStatus = await this.VerifyStatus(transactionData.Content.ServiceResponse.TransactionId);
                        if (this.ValidateRefundStatus(transactionData.Content.ServiceResponse) ||
                            (transactionStatus != null && transactionStatus.OperationCompleted))
                        {
                            this._state.Success("DEVOLUÇÃO EFETUADA");
                        }
                        else
                        {
                            bool cycle = false;
                            int cntReads = 0;
                            // Allows at most six reads, as cntReads runs from 0 through 5, each
                            // followed by a five-second blocking pause.
                            while (!cycle && cntReads <= 5)
                            {
                                transactionStatus = await this.VerifyStatus(transactionData.Content.ServiceResponse.TransactionId);
                                cycle = this.ValidateRefundStatus(transactionData.Content.ServiceResponse) || (transactionStatus != null && transactionStatus.OperationCompleted);
                                cntReads++;
                                Thread.Sleep(5000);
                            }
                            if (transactionStatus != null)
                            {
                                // As in Purchase, the final verdict is an exact "SUCCESSFUL" match
                                // on Content.Status.
                                if (transactionStatus?.Content?.Status == "SUCCESSFUL")
                                {
                                    this._logger.Information("==REFUND==SUCCESS==" + JsonConvert.SerializeObject(transactionStatus));
                                    this._state.Success("DEVOLUÇÃO EFETUADA");
                                }
                                else
                                {
                                    this._logger.Error("==PURCHASE==ERROR==" + JsonConvert.SerializeObject(transactionStatus));
                                    this._state.Failure("DEVOLUÇÃO NÃO EFETUADA");
                                }
                            }
                            else
                            {
                                this._state.Failure("DEVOLUÇÃO NÃO EFETUADA");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);
                this._state.Failure($"ERRO DE LIGAÇÃO AO TPA: {ex.Message}");
            }
        }
    }
}

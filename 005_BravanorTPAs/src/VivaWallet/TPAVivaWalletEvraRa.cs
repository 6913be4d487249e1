/*
 * Runs a terminal purchase or refund through VivaWalletEvraRaService, which the constructor builds
 * once from the request's terminal, store, environment and credential settings. Each operation
 * first makes sure a status webhook is registered. It then starts the transaction and polls its
 * status until a final state appears or 20 polls have passed. Progress and outcome go to the
 * shared _state as Processing, Success or Failure messages. Amounts are converted from integer
 * cents to decimal units before they are sent.
 */
using Bravanor.TPAs.Model;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Threading;
using Bravanor.TPAs.EvraRa;
using Bravanor.TPAs.EvraRa.Response;
using Bravanor.TPAs.EvraRa.Request;

namespace Bravanor.TPAs.VivaWallet;

/// <summary>
/// Runs card payments and refunds on the terminal through the EvraRa service. Every outcome,
/// including exceptions, is reported through _state, so callers never see a thrown error.
/// </summary>
public class TPAVivaWalletEvraRa : TPAZSPayBase
{
    private VivaWalletEvraRaService _service;
    private TPARequestVivaWalletEvraRa _request;
    /// <summary>
    /// Passed as the reseller identifier to both the webhook status check and webhook creation.
    /// </summary>
    private string _revendedorID = "YOUR_RESELLER_ID";

    /// <summary>
    /// Keeps the request for later MerchantId and Posto lookups and builds one service that every
    /// call on this instance reuses.
    /// </summary>
    public TPAVivaWalletEvraRa(TPARequestVivaWalletEvraRa request, ITPAState state)
        : base(TPAModelEnum.VIVAWALLET_EVRARA)
    {
        _request = request;
        _state = state;
        _service = new VivaWalletEvraRaService(
            request.TerminalSerialNumber,
            request.SerNum,
            request.Loja,
            request.CashRegisterId,
            request.MerchantId,
            request.SourceCode,
            request.Posto,
            request.ApiEnvironment,
            request.ISVMode,
            _logger,
            request.ApiKey,
            request.ApiSecret
        );
    }

    /// <summary>
    /// Blocks on the async status call. If ParseStatusResponse accepts the reply, the reply is
    /// returned, and inOperation stays true for any status other than exactly "SUCCESSFUL",
    /// including when Content is missing. Otherwise it returns null with inOperation false. That
    /// ends the caller's polling loop, and the caller then reports failure.
    /// </summary>
    public EvraRaStatusResponse GetTransactionStatus(string transactionId, TransactionType transactionType, out bool inOperation)
    {
        var request = _service.GetStatusAsync<EvraRaStatusResponse>(transactionId, transactionType).GetAwaiter().GetResult();

        var continueOperation = ParseStatusResponse(request);
        if (continueOperation)
        {
            inOperation = request.Response.Content?.Status != "SUCCESSFUL";
            return request;
        }

        inOperation = false;
        return null;
    }

    private string GetTransactionReference(ContentDataStatus content)
    {
        if (content == null)
        {
            return string.Empty;
        }
        // In ISV mode the reference is the merchant transaction from the event data; otherwise it
        // is the checkout merchant reference. An empty result falls back to ZsTransactionId.
        var reference = _service.UseISV ? content.ServiceResponse?.EventData?.MerchantTrns : content.CheckoutServiceResponse?.MerchantReference;
        if (string.IsNullOrEmpty(reference))
        {
            reference = content.ZsTransactionId;
        }
        return reference;
    }
    /// <summary>
    /// Checks the reseller's webhook and creates one when the check returns nothing or a status
    /// other than 200. A missing or non-200 creation reply throws. The caller's catch turns that
    /// into a connection failure message before any payment starts.
    /// </summary>
    private async Task ValidateWebhook()
    {
        EvraRaWebhookStatusResponse webhookStatus = await _service.StatusWebhookAsync(_revendedorID);
        if (webhookStatus == null || (webhookStatus != null && webhookStatus.Response?.StatusCode != 200))
        {
            var webhookCreate = await _service.CreateWebhookAsync(_request.MerchantId, _revendedorID);
            if (webhookCreate != null && webhookCreate.Response != null)
            {
                if (webhookCreate.Response.StatusCode != 200)
                {
                    throw new InvalidOperationException("Não foi possível criar o Webhook");
                }
            }
            else
            {
                throw new InvalidOperationException("Não foi possível criar o Webhook");
            }

        }
    }
    public async override Task Purchase(int cents)
    {
        try
        {
            await ValidateWebhook();

            _state.Processing("INICIA PAGAMENTO");
            // Casting before dividing keeps the cents: 1234 becomes 12.34 rather than 12.
            decimal valor = (decimal)cents / 100;

            EvraRaPaymentResponse request = await _service.ProcessPaymentAsync(valor);

            if (ParsePaymentResponse(request))
            {
                var inOperation = true;
                int attempts = 0;
                // Runs up to 20 polls, with a blocking 5-second sleep after each unfinished one,
                // about 100 seconds in all. Running out of attempts reports failure.
                while (inOperation && attempts < 20)
                {
                    EvraRaStatusResponse status = GetTransactionStatus(request.Response.Content.ZsTransactionId, TransactionType.Payment, out inOperation);
                    if (status != null)
                    {
                        // Errors are checked before the status, so a reply that lists errors fails
                        // even if its status is SUCCESSFUL.
                        if (status.Response.Content?.Errors?.Any() == true)
                        {
                            _state.Failure("FALHA NO PAGAMENTO");
                            inOperation = false;
                            return;
                        }
                        if (status.Response.Content?.Status == "SUCCESSFUL")
                        {
                            // SetContent stores the reference chosen by GetTransactionReference
                            // and returns the state, so Success is reported with that reference
                            // attached.
                            _state.SetContent(GetTransactionReference(status.Response.Content)).Success("SUCESSO");
                            inOperation = false;
                            return;
                        }
                        if (status.Response.Content?.Status == "CANCELLED")
                        {
                            _state.Failure("CANCELADO");
                            inOperation = false;
                            return;
                        }

                        _state.Processing("AGUARDA PAGAMENTO");

                    }

                    attempts++;
                    Thread.Sleep(5000);
                }
                _state.Failure("FALHA NO PAGAMENTO");
            }
            else
            {
                _state.Failure("FALHA NO PAGAMENTO");
            }

        }
        catch (Exception ex)
        {
            _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }

    /// <summary>
    /// Follows the same flow as Purchase, but refunds against the given reference and the request's
    /// Posto. A successful refund reports no reference content.
    /// </summary>
    public async override Task Refund(string reference, int returnAmountCents)
    {
        try
        {
            await ValidateWebhook();

            _state.Processing("INICIA DEVOLUÇÃO");

            decimal valor = (decimal)returnAmountCents / 100;

            EvraRaRefundResponse request = await _service.ProcessRefundAsync(reference, valor, _request.Posto);

            if (ParseRefundResponse(request))
            {
                string zsTransactionId = request.Response.Content?.ZsTransactionId;
                // Without the refund's transaction id there is nothing to poll, so the refund
                // fails at once.
                if (string.IsNullOrEmpty(zsTransactionId))
                {
                    _logger.Error("Devolução aceite pelo EvraRa sem zs_transaction_id na resposta");
                    _state.Failure("FALHA NA DEVOLUÇÃO");
                }
                else
                {
                    var inOperation = true;
                    int attempts = 0;
                    // Uses the same limits as Purchase: 20 polls with 5 seconds between them, then
                    // failure.
                    while (inOperation && attempts < 20)
                    {
                        EvraRaStatusResponse status = GetTransactionStatus(zsTransactionId, TransactionType.Refund, out inOperation);
                        if (status != null)
                        {
                            if (status.Response.Content?.Errors?.Any() == true)
                            {
                                _state.Failure("FALHA NA DEVOLUÇÃO");
                                return;
                            }
                            if (status.Response.Content?.Status == "SUCCESSFUL")
                            {
                                _state.Success("SUCESSO");
                                return;
                            }

                            if (status.Response.Content?.Status == "CANCELLED")
                            {
                                _state.Failure("CANCELADO");
                                return;
                            }

                            _state.Processing("AGUARDA DEVOLUÇÃO");
                        }

                        attempts++;
                        Thread.Sleep(5000);
                    }
                    _state.Failure("FALHA NA DEVOLUÇÃO");
                }
            }
            else
            {
                _state.Failure("FALHA NA DEVOLUÇÃO");
            }
        }
        catch (Exception ex)
        {
            _logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }
}

/*
 * Drives payments and refunds through VivaWalletEvraRaService, blocking the calling thread until
 * an outcome is reported. Each operation first makes sure a webhook is registered for the reseller
 * id, then converts cents to a decimal amount, submits the request and checks the HTTP-style
 * status code of the reply. When the reply is accepted, it polls the transaction status every five
 * seconds, up to twenty times, and reports SUCCESSFUL, CANCELLED or any returned errors through
 * ITPAState. Any exception, including a failed webhook setup, becomes a failure whose text carries
 * the exception message.
 */
using System;
using Serilog;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bravanor.TPAs.Model;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.VivaWallet;

public class TPAVivaWalletEvraRa : BaseAPITPA
{
    private VivaWalletEvraRaService _service;
    private TPARequestVivaWalletEvraRa _request;

    /// <summary>
    /// The same reseller id is sent both when checking and when creating the webhook.
    /// </summary>
    private string _revendedorID = "RESELLER_ID_PLACEHOLDER";

    public TPAVivaWalletEvraRa(
        TPARequestVivaWalletEvraRa request,
        ITPAState state)
        : base(TPAModelEnum.VIVAWALLET_EVRARA)
    {
        _request = request;
        _state = state;

        // All terminal, store and merchant identifiers from the request are handed to the service
        // once, at construction.
        _service = new VivaWalletEvraRaService(request.TerminalSerialNumber,
            request.SerNum, 
            request.Loja, 
            request.CashRegisterId, 
            request.MerchantId, 
            request.SourceCode,
            request.Posto, 
            request.ApiEnvironment,
            _logger);
    }

    /// <summary>
    /// Returns true only for 201, where the payment was accepted and the state moves to awaiting
    /// payment. 400 and 422 set a failure and log the first error message, and 401 logs the status
    /// message. Any other code, or a null response, returns false without touching the state, which
    /// leaves Purchase to report the failure.
    /// </summary>
    private bool ParsePaymentResponse(EvraRaPaymentResponse response)
    {
        if (response != null && response.Response != null)
        {
            switch (response.Response.StatusCode)
            {
                case 201:
                    _state.Processing("AGUARDA PAGAMENTO");
                    return true;
                case 400:
                case 422:
                    _state.Failure("FALHA NO PAGAMENTO");
                    if (response.Response.Content.Errors != null)
                    {
                        _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                    }
                    return false;
                case 401:
                    _state.Failure("FALHA NO PAGAMENTO");
                    _logger.Error(response.Response.StatusMessage);
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Same mapping as ParsePaymentResponse with refund wording, except that 201 does not change
    /// the state.
    /// </summary>
    private bool ParseRefundResponse(EvraRaRefundResponse response)
    {
        if (response != null && response.Response != null)
        {
            switch (response.Response.StatusCode)
            {
                case 201:
                    return true;
                case 400:
                case 422:
                    _state.Failure("FALHA NA DEVOLUÇÃO");
                    if (response.Response.Content.Errors != null)
                    {
                        _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                    }
                    return false;
                case 401:
                    _state.Failure("FALHA NA DEVOLUÇÃO");
                    _logger.Error(response.Response.StatusMessage);
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts both 200 and 201. Only 400 and 401 set a failure here; 422 and other codes return
    /// false silently, and GetTransactionStatus then returns null.
    /// </summary>
    private bool ParseStatusResponse(EvraRaStatusResponse response)
    {
        if (response != null && response.Response != null)
        {
            switch (response.Response.StatusCode)
            {
                case 200:
                case 201:
                    return true;
                case 400:
                    _state.Failure("FALHA NO PAGAMENTO");
                    if (response.Response.Content.Errors != null)
                    {
                        _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                    }
                    return false;
                case 401:
                    _state.Failure("FALHA NO PAGAMENTO");
                    _logger.Error(response.Response.StatusMessage);
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null and sets inOperation to false when the status reply is rejected. Otherwise
    /// inOperation is true for every status except the exact, case-sensitive string "SUCCESSFUL",
    /// so "CANCELLED" and a pending status both keep the caller's loop flag set.
    /// </summary>
    public EvraRaStatusResponse GetTransactionStatus(string transactionId, TransactionType transactionType, out bool inOperation)
    {
        var statusResponse = _service.GetStatusAsync(transactionId, transactionType).GetAwaiter().GetResult();

        if (ParseStatusResponse(statusResponse))
        {
            inOperation = statusResponse.Response.Content.Status != "SUCCESSFUL";
            
            return statusResponse;
        }

        inOperation = false;
        return null;
    }

    /// <summary>
    /// Checks the webhook first and creates it only when the check returned nothing or a code other
    /// than 200. Creation must return 200; a null result, a null Response or any other code throws
    /// InvalidOperationException, which Purchase and Refund catch and report as a connection
    /// failure.
    /// </summary>
    private async Task ValidateWebhook()
    {
        var statusResult = await _service.StatusWebhookAsync(_revendedorID);
        
        if (statusResult == null || (statusResult != null && statusResult.Response?.StatusCode != 200))
        {
            var createResult = await _service.CreateWebhookAsync(_request.ApiKey, _request.ApiSecret, _request.MerchantId, _revendedorID);
         
            if(createResult != null && createResult.Response != null)
            {
                if (createResult.Response.StatusCode != 200)
                    throw new InvalidOperationException("Não foi possível criar o Webhook");
            }
            else
                throw new InvalidOperationException("Não foi possível criar o Webhook");
        }
    }

    public override void Purchase(int cents)
    {
        try
        {
            ValidateWebhook().GetAwaiter().GetResult();
            
            _state.Processing("INICIA PAGAMENTO");

            // Exact decimal division: 1234 cents becomes 12.34 and 5 cents becomes 0.05.
            decimal amount = (decimal)cents / 100;

            var result = _service.ProcessPaymentAsync(amount, _request.Posto).GetAwaiter().GetResult();

            // Any reply other than 201 skips polling and falls through to the failure below.
            if (ParsePaymentResponse(result))
            {
                var looping = true;
                var tries = 0;

                // looping is set by GetTransactionStatus, so a rejected status reply ends the loop
                // after one sleep. Otherwise up to 20 polls 5000 ms apart give roughly 100 seconds
                // before the failure below.
                while (looping && tries < 20)
                {
                    var status = GetTransactionStatus(result.Response.Content.ZsTransactionId, TransactionType.Payment, out looping);

                    if (status is not null)
                    {
                        // Any entry in Errors fails the payment even when a status is also
                        // present, so errors are checked before Status.
                        if (status.Response.Content.Errors.Any())
                        {
                            _state.Failure("FALHA NO PAGAMENTO");
                            looping = false;
                            return;
                        }

                        if (status.Response.Content.Status == "SUCCESSFUL")
                        {
                            // On success the MerchantTrns from the event data becomes the state
                            // content.
                            _state.SetContent(status.Response.Content.ServiceResponse.EventData.MerchantTrns.ToString()).Success("SUCESSO");
                            looping = false;
                            return;
                        }

                        if (status.Response.Content.Status == "CANCELLED")
                        {
                            _state.Failure("CANCELADO");
                            looping = false;
                            return;
                        }
                        
                        // Any status other than SUCCESSFUL or CANCELLED is treated as still
                        // pending.
                        _state.Processing("AGUARDA PAGAMENTO");
                    }

                    tries++;
                    Thread.Sleep(5000);
                }

                _state.Failure("FALHA NO PAGAMENTO");
                return;
            }

            _state.Failure("FALHA NO PAGAMENTO");
        }
        catch (Exception ex)
        {
            _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }

    public override void Refund(string reference, int returnAmountCents)
    {
        try
        {
            ValidateWebhook().GetAwaiter().GetResult();

            _state.Processing("INICIA DEVOLUÇÃO");

            decimal amount = (decimal)returnAmountCents / 100;

            var result = _service.ProcessRefundAsync(reference, amount, _request.Posto).GetAwaiter().GetResult();

            // Only a 201 reply starts polling; ParseRefundResponse has already set the failure for
            // 400, 401 and 422.
            if (ParseRefundResponse(result))
            {
                var looping = true;
                var tries = 0;

                while (looping && tries < 20)
                {
                    // Polls the refund transaction returned by the refund request.
                    var status = GetTransactionStatus(result.Response.Content.ZsTransactionId, TransactionType.Refund, out looping);

                    if (status is not null)
                    {
                        if (status.Response.Content.Errors.Any())
                        {
                            _state.Failure("FALHA NA DEVOLUÇÃO");
                            return;
                        }

                        // Unlike Purchase, a successful refund sets no content on the state.
                        if (status.Response.Content.Status == "SUCCESSFUL")
                        {
                            _state.Success("SUCESSO");
                            return;
                        }

                        if (status.Response.Content.Status == "CANCELLED")
                        {
                            _state.Failure("CANCELADO");
                            return;
                        }
                        
                        _state.Processing("AGUARDA DEVOLUÇÃO");
                    }

                    tries++;
                    Thread.Sleep(5000);
                }

                _state.Failure("FALHA NO PAGAMENTO");
                return;
            }

            _state.Failure("FALHA NA DEVOLUÇÃO");
        }
        catch (Exception ex)
        {
            _logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }

}

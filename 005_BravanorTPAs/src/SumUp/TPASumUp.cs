/*
 * Runs SumUp card payments and refunds for the till through SumUpEvraRaService, reporting each
 * step to ITPAState in Portuguese. Purchase and Refund follow the same order: probe the terminal
 * with Connect, send the request and check it with ParsePaymentResponse or ParseRefundResponse.
 * They then poll GetTransactionStatus up to 20 times, 5 seconds apart, until the status is
 * SUCCESSFUL or FAILED or carries errors. Pairing, removing and listing devices are thin wrappers
 * that turn service results into response objects.
 */
using Bravanor.TPAs.Model;
using Bravanor.TPAs.EvraRa;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.SumUp;

public class TPASumUp : TPAZSPayBase
{
    private readonly TPARequestSumUp _request;
    private SumUpEvraRaService _service;

    public TPASumUp(TPARequestSumUp request, ITPAState state) : base(TPAModelEnum.SUMUP)
    {
        _request = request;
        _state = state;
        _service = new SumUpEvraRaService(request.TerminalSerialNumber, request.SerNum, request.Loja, request.Posto,
            request.MerchantId, request.ApiEnvironment, _logger, state);
    }

    /// <summary>
    /// 200 and 201 count as success. 400 and 401 report a payment failure and log the reason, while
    /// any other code or a missing Response returns false without touching _state.
    /// </summary>
    private bool ParseStatusResponse(EvraRaStatusResponseSumUp response)
    {
        if (response is { Response: not null })
        {
            switch (response.Response.StatusCode)
            {
                case 200:
                case 201:
                {
                    return true;
                }
                case 400:
                {
                    _state.Failure("FALHA NO PAGAMENTO");
                    if (response.Response.Content.Errors != null)
                    {
                        _logger.Error(response.Response.Content.Errors.FirstOrDefault()!.Message);
                    }
                    return false;
                }
                case 401:
                {
                    _state.Failure("FALHA NO PAGAMENTO");
                    _logger.Error(response.Response.StatusMessage);
                    return false;
                }
                default:
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Blocks on the async status call. inOperation is true for any status other than the exact
    /// string SUCCESSFUL, so FAILED also leaves it true and callers test the status themselves.
    /// When parsing fails the result is null and inOperation is false, which ends the callers'
    /// polling loops.
    /// </summary>
    public EvraRaStatusResponseSumUp GetTransactionStatus(string transactionId,
        TransactionType transactionType, out bool inOperation)
    {
        var response = _service.GetStatusAsync<EvraRaStatusResponseSumUp>(transactionId, transactionType).GetAwaiter()
            .GetResult();

        if (ParseStatusResponse(response))
        {
            inOperation = response.Response.Content.Status != "SUCCESSFUL";
            return response;
        }

        inOperation = false;
        return null;
    }

    /// <summary>
    /// Probes with onlyTest, so this returns whether the gateway answered 200 for the terminal and
    /// leaves the failure message to the caller.
    /// </summary>
    public override async Task<bool> Connect()
    {
        var transactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");

        _state.Processing("A CONECTAR AO DISPOSITIVO");

        return await _service.GetDevice(transactionId, onlyTest: true);
    }

    public override async Task Purchase(int cents)
    {
        _state.Processing("INICIA PAGAMENTO");

        // Casting before dividing keeps the fraction: 1250 cents gives 12.50, where integer
        // division would give 12.
        var amount = (decimal)cents / 100;

        try
        {
            if (!await Connect())
            {
                _state.Failure("SEM LIGAÇÃO AO DISPOSITIVO");
                return;
            }

            var paymentResponse = await _service.ProcessPaymentAsync(amount);

            if (ParsePaymentResponse(paymentResponse))
            {
                var inOperation = true;
                // The loop sleeps before each check, so the first status read comes 5 seconds
                // after the request and the loop waits at most 20 × 5 = 100 seconds. A null result
                // ends the loop because GetTransactionStatus then sets inOperation to false.
                for (var i = 0; inOperation && i < 20; i++)
                {
                    Thread.Sleep(5000);

                    var result = GetTransactionStatus(paymentResponse.Response.Content.ZsTransactionId,
                        TransactionType.Payment, out inOperation);
                    if (result != null)
                    {
                        if (result.Response.Content.Errors.Any())
                        {
                            _state.Failure("FALHA NO PAGAMENTO");
                            inOperation = false;
                            return;
                        }

                        // The status is upper-cased here, so a lowercase value also matches,
                        // whereas GetTransactionStatus compares it case-sensitively.
                        if (result.Response.Content.Status.ToUpper() == "SUCCESSFUL")
                        {
                            _state.SetContent(result.Response.Content.ZsTransactionId.ToString()).Success("SUCESSO");
                            inOperation = false;
                            return;
                        }

                        if (result.Response.Content.Status.ToUpper() == "FAILED")
                        {
                            _state.Failure("CANCELADO");
                            inOperation = false;
                            return;
                        }
                        else
                        {
                            _state.Processing("AGUARDA PAGAMENTO");
                        }
                    }
                }

                // Reached when 20 polls pass without a final status, or when a status check
                // returns null.
                _state.Failure("FALHA NO PAGAMENTO");
                return;
            }
            else
            {
                _state.Failure("FALHA NO PAGAMENTO");
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown by a null inside a reply, is logged and shown to
            // the cashier with its message instead of propagating.
            _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }


    public override async Task Refund(string reference, int returnAmountCents)
    {
        try
        {
            if (!await Connect())
            {
                _state.Failure("SEM LIGAÇÃO AO DISPOSITIVO");
                return;
            }

            _state.Processing("INICIA DEVOLUÇÃO");

            var amount = (decimal)returnAmountCents / 100;
            var response = await _service.ProcessRefundAsync(reference, amount, _request.Posto);

            if (ParseRefundResponse(response))
            {
                var inOperation = true;
                var pos = 0;

                // Unlike Purchase, the first status check runs at once and the sleep follows it,
                // still with at most 20 checks.
                while (inOperation && pos < 20)
                {
                    var result =
                        GetTransactionStatus(response.Response.Content.ZsTransactionId, TransactionType.Refund,
                            out inOperation);

                    if (result != null)
                    {
                        if (result.Response.Content.Errors.Any())
                        {
                            _state.Failure("FALHA NA DEVOLUÇÃO");
                            inOperation = false;
                            return;
                        }

                        if (result.Response.Content.Status.ToUpper() == "SUCCESSFUL")
                        {
                            _state.Success("SUCESSO");
                            inOperation = false;
                            return;
                        }

                        if (result.Response.Content.Status.ToUpper() == "FAILED")
                        {
                            _state.Failure("CANCELADO");
                            inOperation = false;
                            return;
                        }
                        else
                        {
                            _state.Processing("AGUARDA DEVOLUÇÃO");
                        }
                    }

                    pos++;
                    Thread.Sleep(5000);
                }

                _state.Failure("FALHA NO PAGAMENTO");
                return;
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
    
    public async Task<bool> RemoveDevice(string terminalId)
    {
        return await _service.DeleteDevice(terminalId);
    }
    
    /// <summary>
    /// The service's second tuple item is the device id when pairing succeeds and the error text
    /// otherwise. It goes to TerminalId or ErrorMessage, and the other field is set to empty.
    /// </summary>
    public async Task<SumUpDevicePairResponse> PairDevice(string paringCode, string deviceName)
    {
        var transactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");

        var (isPaired, deviceId) = await _service.PostDevice(transactionId, paringCode, deviceName);

        var result = new SumUpDevicePairResponse
        {
            IsPaired = isPaired
        };

        if (isPaired)
        {
            result.TerminalId = deviceId;
            result.ErrorMessage = string.Empty;
        }
        else
        {
            result.ErrorMessage = deviceId;
            result.TerminalId = string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Returns null when the service gives null, that is on any non-200 or missing reply. Otherwise
    /// each device is reduced to its id, identifier, status and name.
    /// </summary>
    public async Task<SumUpDevicesListResponse> GetDevices()
    {
        var transactionId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");

        var results = await _service.GetDevices();

        if (results != null)
        {
            return new SumUpDevicesListResponse
            {
                Items = results.Items.Select(d =>
                {
                    return new SumUpDeviceInfo()
                    {
                        DeviceId = d.Id,
                        DeviceIdentifier = d.Device.Identifier,
                        Status = d.Status,
                        Name = d.Name
                    };
                }).ToList()
            };
        }

        return null;
    }
}

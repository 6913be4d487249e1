/*
 * Sends SumUp payment, refund, status and device-management calls through the shared EvraRa
 * gateway client, and builds each call the same way. A request object is serialized to JSON,
 * headers are derived from that body with GetRequestHeaders, and the body goes to a named route.
 * Payment, refund and status hand off to base-class methods. The device methods call _client
 * directly and map the gateway's status code to a result, with failure texts in Portuguese. Every
 * request carries the client id built in the constructor.
 */
using Newtonsoft.Json;
using Serilog;
using Bravanor.TPAs.Model;
using Bravanor.TPAs.EvraRa;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.SumUp;

/// <summary>
/// Adapts the shared EvraRa gateway client to the SumUp routes, which are prefixed "sumup/". It
/// reports pairing and removal outcomes to the cashier through ITPAState.
/// </summary>
public class SumUpEvraRaService : Bravanor.TPAs.EvraRa.EvraRaService, Bravanor.TPAs.EvraRa.Interface.IZSPayService
{
    private readonly ITPAState _state;

    public SumUpEvraRaService(string terminalSerialNumber, string serNum, string loja, int posto, string merchantId,
        int apiEnvironment, ILogger? logger, ITPAState state) : base("sumup/", terminalSerialNumber, serNum, loja, posto,
        merchantId, apiEnvironment, logger)
    {
        // The client id joins three values with underscores: serNum "A1", loja "L2" and posto 3
        // give "A1_L2_3", and every request this class builds carries it.
        _zsClientId = $"{serNum}_{loja}_{posto}";
        _state = state;
    }

    /// <summary>
    /// Inside this method, EvraRaStatusResponseSumUp names the type parameter, not the class of that
    /// name. The call below passes the caller's type argument on.
    /// </summary>
    public async Task<EvraRaStatusResponseSumUp> GetStatusAsync<EvraRaStatusResponseSumUp>(string transactionId,
        TransactionType transactionType)
    {
        var request = new SumUpStatusRequest(_zsClientId, transactionId, _merchantId, transactionType);

        var requestString = JsonConvert.SerializeObject(request);

        return await GetStatusAsync<EvraRaStatusResponseSumUp>(requestString);
    }

    public async Task<EvraRaPaymentResponse> ProcessPaymentAsync(decimal amount)
    {
        // The two trailing nulls leave the request's optional fields unset. The transaction id
        // that the base call tracks is read back from the built request, so it is whatever that
        // request's constructor assigned.
        var paymentRequest = new EvraRaPaymentSumUpRequest(_zsClientId, _terminalSerialNumber, _merchantId,
            amount, null, null);

        var requestString = JsonConvert.SerializeObject(paymentRequest);

        return await ProcessPaymentAsync("payment", requestString, amount, paymentRequest.ZsTransactionId,
            "evrara-sumup");
    }

    /// <summary>
    /// transactionId is the reference of the transaction to refund and goes into the request body;
    /// the refund itself is tracked under the new request's own ZsTransactionId.
    /// </summary>
    public async Task<EvraRaRefundResponse> ProcessRefundAsync(string transactionId, decimal amount, int posto)
    {
        var refundRequest = new EvraRaSumUpRequestRefund(_zsClientId, _terminalSerialNumber, _merchantId, transactionId,
            amount);

        var requestString = JsonConvert.SerializeObject(refundRequest);

        return await ProcessRefundAsync("refund", requestString, amount, refundRequest.ZsTransactionId, "evrara-sumup");
    }

    /// <summary>
    /// Returns a pair whose second item depends on the outcome: the new device id on 200, the first
    /// gateway error message on 400 or 422 (null when no errors were sent), the status message on
    /// 401, and an empty string for any other code or a missing reply. Every failing path also
    /// reports to _state; success does not.
    /// </summary>
    public async Task<(bool, string)> PostDevice(string transactionId, string pairingCode, string deviceName)
    {
        var request = new SumUpDevicePost(_zsClientId, transactionId, pairingCode, _merchantId, deviceName);
        var body = JsonConvert.SerializeObject(request);

        var headers = GetRequestHeaders(body);

        var response = await _client.PostRequest<EvraRaResponse>("device", body, headers);

        if (response != null && response.Response != null)
        {
            switch (response.Response.StatusCode)
            {
                case 200:
                    return (true, response.Response.Content.ServiceResponse.Id);
                case 400:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return (false, response.Response.Content.Errors?[0]?.Message);
                case 401:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.StatusMessage);
                    return (false, response.Response.StatusMessage);
                case 422:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return (false, response.Response.Content.Errors?[0]?.Message);
                default:
                    break;
            }
        }

        _state.Failure("Erro ao parear dispositivo");
        return (false, string.Empty);
    }

    /// <summary>
    /// With onlyTest set, the result is only whether the gateway answered 200, and _state is left
    /// untouched even on failure; Connect probes the terminal this way. Otherwise a 200 stores the
    /// device id as state content and reports success.
    /// </summary>
    public async Task<bool> GetDevice(string transactionId, string? terminalSerialNumber = null, bool onlyTest = false)
    {
        // A null terminalSerialNumber falls back to the serial this service was built with.
        var request = new SumUpDeviceGet(_zsClientId, transactionId, terminalSerialNumber ?? _terminalSerialNumber,
            _merchantId);
        var body = JsonConvert.SerializeObject(request);

        var headers = GetRequestHeaders(body);

        var response = await _client.GetRequest<EvraRaResponse>("device", headers, body);

        if (response != null && response.Response != null)
        {
            if (onlyTest)
            {
                return response.Response.StatusCode == 200;
            }

            switch (response.Response.StatusCode)
            {
                case 200:
                    _state.SetContent(response.Response.Content.ServiceResponse.Id).Success("DISPOSITIVO PAREADO");
                    return true;

                case 400:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return false;
                case 401:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.StatusMessage);
                    return false;
                case 422:
                    _state.Failure("Erro ao parear dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return false;
                default:
                    break;
            }
        }

        // Guarded so that a probe getting no reply or an unlisted code stays silent.
        if (!onlyTest)
        {
            _state.Failure("Erro ao parear dispositivo");
        }

        return false;
    }

    /// <summary>
    /// Lists the merchant's devices by sending no transaction id or serial. Any reply other than
    /// 200, or none at all, gives null without reporting to _state.
    /// </summary>
    public async Task<ServiceResponseDevices?> GetDevices()
    {
        var request = new SumUpDeviceGet(_zsClientId, null, null, _merchantId);
        var body = JsonConvert.SerializeObject(request);

        var headers = GetRequestHeaders(body);

        var response = await _client.GetRequest<EvraRaResponseDevices>("devices", headers, body);

        if (response is { Response: not null } && response.Response.StatusCode == 200)
        {
            return response.Response.Content.ServiceResponse;
        }

        return null;
    }

    public async Task<bool> DeleteDevice(string terminalId)
    {
        // Each removal uses a fresh GUID as its transaction id, and a null terminalId falls back
        // to this service's own serial.
        var request = new SumUpDeviceDel(_zsClientId, Guid.NewGuid().ToString().Replace("{", "").Replace("}", ""),
            terminalId ?? _terminalSerialNumber, _merchantId);
        var body = JsonConvert.SerializeObject(request);

        var headers = GetRequestHeaders(body);

        var response = await _client.DeleteRequest<EvraRaResponse>("device", body, headers);

        if (response != null && response.Response != null)
        {
            switch (response.Response.StatusCode)
            {
                case 200:
                    if (response.Response.StatusCode == 200)
                    {
                        _state.SetContent(response.Response.Content.ServiceResponse.Id).Success("DISPOSITIVO REMOVIDO");
                        return true;
                    }

                    _state.Failure("Erro ao remover o dispositivo");
                    return false;

                case 400:
                    _state.Failure("Erro ao remover o dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return false;
                case 401:
                    _state.Failure("Erro ao remover o dispositivo: " + response.Response.StatusMessage);
                    return false;
                case 422:
                    _state.Failure("Erro ao remover o dispositivo: " + response.Response.Content.Errors?[0]?.Message);
                    return false;
                // Unlisted codes and a missing reply return false without calling _state.Failure,
                // unlike the pairing methods.
                default:
                    break;
            }
        }


        return false;
    }
}

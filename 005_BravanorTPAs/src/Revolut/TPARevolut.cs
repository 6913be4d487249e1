/*
 * Runs card payments on a Revolut terminal through RevolutService, reporting progress and results
 * in Portuguese status texts. Purchase creates an order, picks a terminal and sends it a payment
 * intent. It then polls the intent until it completes, records the order id as the transaction
 * reference, and polls the resulting payment for its final state. While an intent is outstanding
 * it sits in a static map keyed by the request's Posto. Cancel, even on another instance, can look
 * it up there, and the polling loop then sees the cancelled state. Refund refunds an order by id,
 * and GetDevices and GetLocations list terminals and locations, passing on the service's error
 * details when a listing fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Revolut;

public class TPARevolut : BaseAPITPA
{
    /// <summary>
    /// Elapsed time counts only these delays, so the real wait before a timeout also includes each
    /// request's duration.
    /// </summary>
    private const int POLL_INTERVAL_MS = 1_000;
    private const int INTENT_POLL_TIMEOUT_MS = 90_000; // wait for the customer to pay on the terminal
    private const int PAYMENT_POLL_TIMEOUT_MS = 60_000; // wait for the payment to be captured

    /// <summary>
    /// Static so every instance shares it: a Cancel built for the same Posto finds the intent a
    /// running Purchase registered.
    /// </summary>
    private static readonly ConcurrentDictionary<int, string> _activeIntents = new();

    private readonly TPARequestRevolut? _request;
    private readonly RevolutService _service;

    /// <summary>
    /// The request may be null, in which case the service gets a null key and sandbox false.
    /// Purchase, GetDevices and GetLocations check for a key before calling out.
    /// </summary>
    public TPARevolut(TPARequestRevolut? request, ITPAState state) : base(TPAModelEnum.REVOLUT)
    {
        _request = request;
        _state = state;
        _service = new RevolutService(request?.ApiKey, request?.Sandbox ?? false, _logger);
    }

    public override async Task Purchase(int cents)
    {
        _state.Processing("A ENVIAR PEDIDO");

        if (string.IsNullOrWhiteSpace(_request?.ApiKey))
        {
            _state.Failure("REVOLUT NAO CONFIGURADO");
            return;
        }

        int amount = cents;
        string? intentId = null;

        try
        {
            // 1) create the order used to track and refund the payment
            RevolutOrderResponse? order = await _service.CreateOrderAsync(amount, "EUR", _request.LocationId, $"VelsaTo {_request.SerNum}_{_request.Loja}_{_request.Posto}");
            // A failed order call (null) and a reply without an id are both treated as creation
            // failure.
            if (order == null || string.IsNullOrEmpty(order.Id))
            {
                _state.Failure("FALHA AO CRIAR PEDIDO");
                return;
            }

            // 2) resolve the terminal the payment will be sent to
            string? terminalId = await _service.ResolveTerminalAsync(_request.TerminalId, _request.LocationId);
            // An empty id means either no terminal was configured and none listed as usable, or
            // the terminal listing failed.
            if (string.IsNullOrEmpty(terminalId))
            {
                _state.Failure("TERMINAL NAO ENCONTRADO");
                return;
            }

            // 3) send the payment to the physical card reader, the customer then presents the card
            _state.Processing("AGUARDA TPA");
            RevolutPaymentIntentResponse? intent = await _service.CreatePaymentIntentAsync(order.Id, terminalId, amount);
            if (intent == null || string.IsNullOrEmpty(intent.Id))
            {
                _state.Failure("FALHA AO ENVIAR PARA O TERMINAL");
                return;
            }

            intentId = intent.Id;
            // Overwrites any entry for the same Posto. The finally block removes it once this
            // purchase ends, whatever the outcome.
            _activeIntents[_request.Posto] = intentId;

            // 4) wait until the customer completes (or cancels/fails) the payment on the terminal
            string? paymentId = await WaitForIntentAsync(intentId);
            // Returns without a new message: for cancelled, failed or timed-out intents,
            // WaitForIntentAsync has already reported Failure.
            if (string.IsNullOrEmpty(paymentId))
                return;

            // keep the order id as the transaction reference so the payment can be refunded later
            _state.SetContent(order.Id);

            // 5) confirm the final result of the captured payment and the card used
            await WaitForPaymentResultAsync(paymentId);
        }
        catch (Exception e)
        {
            _logger.Error("==EXCEPTION_ONPURCHASE== " + e.Message);
            _state.Failure("ERRO DE LIGACAO AO TPA: " + e.Message);
        }
        finally
        {
            // intentId is set only once an intent exists, so failures before that point leave the
            // map untouched.
            if (intentId != null)
                _activeIntents.TryRemove(_request.Posto, out _);
        }
    }

    /// <summary>
    /// Returns the payment id once the intent completes, or null after reporting a failure. With
    /// 1,000 ms steps against 90,000 ms, it reads the intent at most 90 times before timing out.
    /// </summary>
    private async Task<string?> WaitForIntentAsync(string intentId)
    {
        int elapsed = 0;
        string lastState = string.Empty;

        while (elapsed < INTENT_POLL_TIMEOUT_MS)
        {
            RevolutPaymentIntentResponse? intent = await _service.GetPaymentIntentAsync(intentId);

            // A null reply (HTTP or parse failure) is not fatal; the loop waits and reads again
            // until the timeout.
            if (intent != null)
            {
                string state = (intent.State ?? string.Empty).ToLowerInvariant();

                // Status text is pushed only when the state changes, so a long pending phase does
                // not repeat Processing every second.
                if (state != lastState)
                {
                    lastState = state;
                    switch (state)
                    {
                        case "pending":
                            _state.Processing("A PROCESSAR");
                            break;
                        case "processing":
                            _state.Processing("A PROCESSAR");
                            break;
                    }
                }

                if (state == "completed")
                    return intent.PaymentId;

                // This state also results from Cancel cancelling the intent registered by
                // Purchase.
                if (state == "cancelled")
                {
                    _state.Failure("PAGAMENTO CANCELADO");
                    return null;
                }

                if (state == "failed")
                {
                    _state.Failure("ERRO NO PAGAMENTO");
                    return null;
                }
            }

            await Task.Delay(POLL_INTERVAL_MS);
            elapsed += POLL_INTERVAL_MS;
        }

        // On timeout the intent is cancelled so the terminal stops waiting for the card. If the
        // cancel fails, the intent is read once more in case the payment completed meanwhile.
        bool cancelled = await _service.CancelPaymentIntentAsync(intentId);
        // A successful cancel goes straight to the timeout failure. Only a failed cancel triggers
        // one more read.
        if (!cancelled)
        {
            RevolutPaymentIntentResponse? last = await _service.GetPaymentIntentAsync(intentId);
            if (last != null && (last.State ?? string.Empty).ToLowerInvariant() == "completed")
                return last.PaymentId;
        }
        _state.Failure("TEMPO DE ESPERA ESGOTADO");
        return null;
    }

    /// <summary>
    /// Confirms the captured payment, with at most 60 reads one second apart. The order id is
    /// already stored by then, so a decline or timeout here still leaves the reference recorded.
    /// </summary>
    private async Task WaitForPaymentResultAsync(string paymentId)
    {
        int elapsed = 0;

        while (elapsed < PAYMENT_POLL_TIMEOUT_MS)
        {
            RevolutPaymentResponse? payment = await _service.GetPaymentAsync(paymentId);

            if (payment != null)
            {
                string state = (payment.State ?? string.Empty).ToLowerInvariant();

                // Both states count as paid. With brand VISA and last four 1234, the text becomes
                // "PAGAMENTO EFECTUADO - VISA 1234".
                if (state == "captured" || state == "completed")
                {
                    RevolutCardInfo? card = payment.PaymentMethod?.Card;
                    string info = card != null ? "PAGAMENTO EFECTUADO - " + card.CardBrand + " " + card.LastFour : "PAGAMENTO EFECTUADO";
                    _state.Success(info);
                    return;
                }

                if (state == "declined")
                {
                    _state.Failure("PAGAMENTO RECUSADO");
                    return;
                }

                // Any other state, or a null reply, keeps the loop polling.
                if (state == "failed" || state == "cancelled")
                {
                    _state.Failure("ERRO NO PAGAMENTO");
                    return;
                }
            }

            await Task.Delay(POLL_INTERVAL_MS);
            elapsed += POLL_INTERVAL_MS;
        }

        _state.Failure("TEMPO DE ESPERA ESGOTADO");
    }

    /// <summary>
    /// The reference is the order id stored by Purchase, and the currency is fixed to EUR. It makes
    /// a single request and does not poll for the refund's outcome.
    /// </summary>
    public override async Task Refund(string reference, int returnAmountCents)
    {
        _state.Processing("COMUNICACAO");

        try
        {
            // the reference kept from the purchase is the order id
            bool success = await _service.RefundAsync(reference, returnAmountCents, "EUR");

            if (success)
                _state.Success("SUCESSO");
            else
                _state.Failure("FALHA NA DEVOLUCAO");
        }
        catch (Exception e)
        {
            _logger.Error("==EXCEPTION_ONREFUND== " + e.Message);
            _state.Failure("ERRO DE LIGACAO AO TPA: " + e.Message);
        }
    }

    /// <summary>
    /// Returns false when there is no request or no intent registered for this Posto. Otherwise it
    /// returns the result of cancelling that intent.
    /// </summary>
    public override async Task<bool> Cancel()
    {
        if (_request != null && _activeIntents.TryGetValue(_request.Posto, out string? intentId) && !string.IsNullOrEmpty(intentId))
            return await _service.CancelPaymentIntentAsync(intentId);

        return false;
    }

    /// <summary>
    /// ErrorCode -1 means no API key was configured. On a failed listing, ErrorCode is the HTTP
    /// status, or 0 when the request threw, with the API message alongside.
    /// </summary>
    public async Task<RevolutTerminalsListResponse> GetDevices()
    {
        if (string.IsNullOrWhiteSpace(_request?.ApiKey))
            return new RevolutTerminalsListResponse { ErrorCode = -1 };

        List<RevolutTerminal>? terminals = await _service.ListTerminalsAsync(_request.LocationId);
        if (terminals == null)
            return new RevolutTerminalsListResponse { ErrorCode = _service.LastApiStatus, Error = _service.LastApiMessage };

        return new RevolutTerminalsListResponse
        {
            Items = terminals.Select(t => new RevolutTerminalInfo
            {
                DeviceId = t.Id,
                DeviceIdentifier = t.SerialNumber,
                Status = t.Estado,
                Name = t.NomeVisivel
            }).ToList()
        };
    }

    public async Task<RevolutLocationsListResponse> GetLocations()
    {
        if (string.IsNullOrWhiteSpace(_request?.ApiKey))
            return new RevolutLocationsListResponse { ErrorCode = -1 };

        List<RevolutLocation>? locations = await _service.ListLocationsAsync();
        if (locations == null)
            return new RevolutLocationsListResponse { ErrorCode = _service.LastApiStatus, Error = _service.LastApiMessage };

        return new RevolutLocationsListResponse
        {
            Items = locations.Select(l => new RevolutLocationInfo
            {
                Id = l.Id,
                Name = l.Name,
                Address = string.Join(", ", new[] { l.Address?.StreetLine1, l.Address?.City }.Where(s => !string.IsNullOrWhiteSpace(s)))
            }).ToList()
        };
    }
}

/*
 * Wraps the Revolut Merchant REST API around one HttpClient. Every call goes through SendAsync,
 * which adds the bearer key and API-version headers, logs the request and the response, and
 * records LastCode and LastError. Public methods deserialize the body but return it only when
 * IsSuccess sees a 2xx status, so callers get null on failure. After a null, callers read
 * LastError, or for calls routed through GetJsonAsync, LastApiStatus and LastApiMessage. Each
 * request overwrites these properties, so they describe only the most recent call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Bravanor.TPAs.Revolut;

public class RevolutService
{
    public const string REVOLUT_PROD_URL = "https://merchant.revolut.com/";
    public const string REVOLUT_SANDBOX_URL = "https://sandbox-merchant.revolut.com/";
    /// <summary>
    /// Sent as the Revolut-Api-Version header on every request.
    /// </summary>
    public const string REVOLUT_API_VERSION = "2026-08-17";

    private readonly ILogger _logger;
    private readonly string _apiKey;
    private readonly HttpClient _http;
    /// <summary>
    /// Used both as the 300-character cap on LastApiMessage and, cast to a status code, as the
    /// exclusive upper bound in IsSuccess.
    /// </summary>
    private const int MAX_API_MESSAGE = 300;

    public HttpStatusCode? LastCode { get; private set; }
    public string LastError { get; private set; } = string.Empty;
    /// <summary>HTTP status of the last failed call (0 if none completed).</summary>
    public int LastApiStatus { get; private set; }
    /// <summary>Human readable message extracted from the last failed call's response body.</summary>
    public string LastApiMessage { get; private set; } = string.Empty;

    /// <summary>
    /// The REVOLUT_BASE_URL environment variable, when set, wins over the sandbox flag. Each
    /// request then has a 30-second timeout.
    /// </summary>
    public RevolutService(string apiKey, bool sandbox, ILogger logger)
    {
        _logger = logger;
        _apiKey = apiKey;

        // The environment variable REVOLUT_BASE_URL points both environments elsewhere.
        string baseUrl = Environment.GetEnvironmentVariable("REVOLUT_BASE_URL") ?? (sandbox ? REVOLUT_SANDBOX_URL : REVOLUT_PROD_URL);

        _http = new HttpClient
        {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromSeconds(30)
        };
    }

    /// <summary>
    /// A null LastCode (the send threw) fails the pattern, so a call without a response is never a
    /// success. For example, 204 passes and 302 fails.
    /// </summary>
    private bool IsSuccess() => LastCode is >= HttpStatusCode.OK and < (HttpStatusCode)MAX_API_MESSAGE;

    /// <summary>
    /// Sends one request and returns the body text even for non-2xx replies. It returns null only
    /// when the send or read throws.
    /// </summary>
    private async Task<string?> SendAsync(HttpMethod method, string endpoint, string? body = null, string? idempotencyKey = null)
    {
        // Clearing these first keeps a previous call's status from leaking into this one's result.
        LastCode = null;
        LastError = string.Empty;

        using HttpRequestMessage request = new(method, endpoint);
        request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _apiKey);
        request.Headers.TryAddWithoutValidation("Revolut-Api-Version", REVOLUT_API_VERSION);
        if (!string.IsNullOrEmpty(idempotencyKey))
            request.Headers.TryAddWithoutValidation("Idempotency-Key", idempotencyKey);

        if (body != null)
        {
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            _logger.Information($"{method} {_http.BaseAddress}{endpoint} PAYLOAD: {body}");
        }
        else
        {
            _logger.Information($"{method} {_http.BaseAddress}{endpoint}");
        }

        try
        {
            using HttpResponseMessage response = await _http.SendAsync(request);
            LastCode = response.StatusCode;
            string content = await response.Content.ReadAsStringAsync();
            _logger.Information($"{method} {endpoint} ENDED WITH RESPONSE: {(int)response.StatusCode} {content}");
            // Non-2xx bodies are kept in LastError as well as returned, so callers can show the
            // API's own error text.
            if (!response.IsSuccessStatusCode)
                LastError = content;
            return content;
        }
        catch (Exception ex)
        {
            // LastCode stays null on this path, which IsSuccess treats as failure.
            LastError = ex.Message;
            _logger.Error($"{method} {endpoint} ENDED WITH ERROR: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Blank content gives null, and malformed JSON is logged and also gives null. Exceptions other
    /// than JsonException are not caught here.
    /// </summary>
    private T? Deserialize<T>(string? content) where T : class
    {
        if (string.IsNullOrWhiteSpace(content))
            return null;

        try
        {
            return JsonConvert.DeserializeObject<T>(content);
        }
        catch (JsonException ex)
        {
            _logger.Error("Revolut invalid response: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// GET helper used by the listing calls. On failure it fills LastApiStatus and LastApiMessage
    /// for display.
    /// </summary>
    private async Task<JToken?> GetJsonAsync(string endpoint)
    {
        LastApiStatus = 0;
        LastApiMessage = string.Empty;

        string? content = await SendAsync(HttpMethod.Get, endpoint);

        // parse the body on success, or on failure when it is a JSON error object
        JToken? root = IsSuccess() || content?.TrimStart().StartsWith("{") == true ? Deserialize<JToken>(content) : null;

        if (!IsSuccess())
        {
            LastApiStatus = LastCode.HasValue ? (int)LastCode.Value : 0;
            // prefer the API error message (e.g. 401 invalid key, 403 missing permission)
            string? apiMessage = (root as JObject)?["message"]?.ToString();
            if (string.IsNullOrWhiteSpace(apiMessage))
                apiMessage = LastApiStatus > 0 ? content?.Trim() : LastError; // http error / request exception
            LastApiMessage = apiMessage ?? string.Empty;
            // For example, a 450-character message becomes its first 300 characters plus "...",
            // 303 in all.
            if (LastApiMessage.Length > MAX_API_MESSAGE)
                LastApiMessage = LastApiMessage[..MAX_API_MESSAGE] + "...";
            return null;
        }

        return root;
    }

    public async Task<RevolutOrderResponse?> CreateOrderAsync(int amountCents, string currency, string? locationId, string? description)
    {
        RevolutOrderCreateRequest request = new()
        {
            Amount = amountCents,
            Currency = currency,
            LocationId = string.IsNullOrWhiteSpace(locationId) ? null : locationId,
            Description = description
        };

        string payload = JsonConvert.SerializeObject(request);
        string? content = await SendAsync(HttpMethod.Post, "api/orders", payload);
        // Deserialization runs before the status check, and its result is dropped when the call
        // failed.
        RevolutOrderResponse? response = Deserialize<RevolutOrderResponse>(content);

        return IsSuccess() ? response : null;
    }

    public async Task<List<RevolutLocation>?> ListLocationsAsync()
    {
        JToken? token = await GetJsonAsync("api/locations?type=physical");
        if (token == null)
            return null;

        if (token is JArray array)
            return array.ToObject<List<RevolutLocation>>();

        // -2 marks a successful call whose body was not an array. It stays separate from HTTP
        // statuses and from 0 for a failed send.
        LastApiStatus = -2;
        LastApiMessage = "Resposta inesperada da Revolut";
        _logger.Information($"Revolut ListLocations unexpected response: {token}");
        return null;
    }

    public async Task<List<RevolutTerminal>?> ListTerminalsAsync(string? locationId)
    {
        string endpoint = "api/terminals?operation_mode=pos";
        if (!string.IsNullOrWhiteSpace(locationId))
            endpoint += "&location_id=" + locationId;

        JToken? token = await GetJsonAsync(endpoint);
        if (token == null)
            return null;

        // the response is either a plain array or a wrapper object
        if (token is JArray array)
            return array.ToObject<List<RevolutTerminal>>();

        // A wrapper without a terminals list yields an empty list, so null stays reserved for
        // failed calls.
        return token.ToObject<RevolutTerminalsResponse>()?.Terminals ?? new List<RevolutTerminal>();
    }

    /// <summary>
    /// A configured terminal id is returned untouched, with no API call. Otherwise the first listed
    /// terminal is picked that has an id and either no status or "online" (case-insensitive). Null
    /// means the listing failed or nothing matched.
    /// </summary>
    public async Task<string?> ResolveTerminalAsync(string? configuredTerminalId, string? locationId)
    {
        if (!string.IsNullOrWhiteSpace(configuredTerminalId))
            return configuredTerminalId;

        List<RevolutTerminal>? terminals = await ListTerminalsAsync(locationId);
        if (terminals == null)
            return null;

        foreach (RevolutTerminal terminal in terminals)
            if (!string.IsNullOrEmpty(terminal.Id) && (string.IsNullOrEmpty(terminal.Estado) || terminal.Estado.Equals("online", StringComparison.OrdinalIgnoreCase)))
                return terminal.Id;

        return null;
    }

    public async Task<RevolutPaymentIntentResponse?> CreatePaymentIntentAsync(string orderId, string terminalId, int amountCents)
    {
        RevolutPaymentIntentCreateRequest request = new()
        {
            Amount = amountCents,
            TerminalId = terminalId
        };

        string payload = JsonConvert.SerializeObject(request);
        string? content = await SendAsync(HttpMethod.Post, $"api/orders/{orderId}/payment-intents", payload);
        RevolutPaymentIntentResponse? response = Deserialize<RevolutPaymentIntentResponse>(content);

        return IsSuccess() ? response : null;
    }

    public async Task<RevolutPaymentIntentResponse?> GetPaymentIntentAsync(string intentId)
    {
        string? content = await SendAsync(HttpMethod.Get, $"api/payment-intents/{intentId}");
        RevolutPaymentIntentResponse? response = Deserialize<RevolutPaymentIntentResponse>(content);

        return IsSuccess() ? response : null;
    }

    public async Task<bool> CancelPaymentIntentAsync(string intentId)
    {
        // Sends an empty JSON object as the body. Only the status code matters.
        await SendAsync(HttpMethod.Post, $"api/payment-intents/{intentId}/cancel", "{}");
        bool success = IsSuccess();
        _logger.Information($"Revolut CancelPaymentIntent {intentId}: {success}");
        return success;
    }

    public async Task<RevolutPaymentResponse?> GetPaymentAsync(string paymentId)
    {
        string? content = await SendAsync(HttpMethod.Get, $"api/payments/{paymentId}");
        RevolutPaymentResponse? response = Deserialize<RevolutPaymentResponse>(content);

        return IsSuccess() ? response : null;
    }

    public async Task<bool> RefundAsync(string orderId, int amountCents, string currency)
    {
        RevolutRefundRequest request = new()
        {
            Amount = amountCents,
            Currency = currency
        };

        string payload = JsonConvert.SerializeObject(request);
        // A new key is generated on each call, so calling RefundAsync again produces a different
        // Idempotency-Key.
        string idempotencyKey = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");

        // Only a bool is returned; the details remain in LastCode and LastError.
        await SendAsync(HttpMethod.Post, $"api/orders/{orderId}/refund", payload, idempotencyKey);
        bool success = IsSuccess();
        _logger.Information($"Revolut Refund of order {orderId}: {success} {LastError}");
        return success;
    }
}

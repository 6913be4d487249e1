using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Serilog;

namespace Bravanor.Commons;

/// <summary>
/// JSON over HTTP for the payment drivers. A call never throws: LastCode and LastError tell how it went (LastCode
/// stays null when no reply came), and the reply body is deserialized whatever its status.
/// </summary>
public class ZSHttpClient
{
    private readonly HttpClient _client;
    private readonly string _baseUrl;
    private readonly ILogger _logger;

    public HttpStatusCode? LastCode { get; private set; }
    public string LastError { get; set; } = string.Empty;

    /// <param name="acceptAnyCertificate">for devices that serve HTTPS with their own certificate</param>
    public ZSHttpClient(string baseUrl, ILogger logger, bool acceptAnyCertificate = false)
    {
        var handler = new HttpClientHandler();
        if (acceptAnyCertificate)
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        _client = new HttpClient(handler);
        _baseUrl = baseUrl;
        _logger = logger;
    }

    public Task<T> GetRequest<T>(string endpoint, HttpRequestHeaders? headers = null, string? body = null) =>
        Send<T>(HttpMethod.Get, endpoint, body, headers);

    public Task<T> PostRequest<T>(string endpoint, string jsonBody, HttpRequestHeaders? headers = null) =>
        Send<T>(HttpMethod.Post, endpoint, jsonBody, headers);

    public Task<T> DeleteRequest<T>(string endpoint, string? body = null, HttpRequestHeaders? headers = null) =>
        Send<T>(HttpMethod.Delete, endpoint, body, headers);

    private async Task<T> Send<T>(HttpMethod method, string endpoint, string? body, HttpRequestHeaders? headers)
    {
        LastCode = null;
        LastError = string.Empty;
        var request = new HttpRequestMessage(method, _baseUrl.TrimEnd('/') + "/" + endpoint.TrimStart('/'));
        if (body != null)
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        if (headers != null)
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        try
        {
            using var response = await _client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            LastCode = response.StatusCode;
            _logger.Debug("{Method} {Uri} answered {Code}: {Body}", method, request.RequestUri, (int)response.StatusCode, text);
            if (!response.IsSuccessStatusCode)
                LastError = string.IsNullOrEmpty(text) ? response.ReasonPhrase ?? response.StatusCode.ToString() : text;
            try
            {
                return JsonConvert.DeserializeObject<T>(text)!;
            }
            catch (JsonException ex)
            {
                if (response.IsSuccessStatusCode) LastError = ex.Message;
                return default!;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            LastError = ex.Message;
            _logger.Warning("{Method} {Uri} failed: {Error}", method, request.RequestUri, ex.Message);
            return default!;
        }
    }
}

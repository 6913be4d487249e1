/*
 * Calls the Viva Wallet REST API. It gets an OAuth 2.0 client-credentials access token from the
 * accounts host and sends it as a bearer token to create, look up and cancel payment orders on the
 * API host. The token is cached in _token, and ValidateToken fetches a new one only when it is
 * blank, at the start of each order call. Each request uses a new HttpClient. Every public method
 * catches exceptions, logs them and returns a fallback value (false, 0 or NullInstance) instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace Bravanor.TPAs.VivaWallet;

public class VivaWalletService
{
  private const string VIVAWALLET_ACCOUNTS_URL = "https://accounts.vivapayments.com";
  private const string VIVAWALLET_API_URL = "https://api.vivapayments.com";

  //PROD
  private const string username = "YOUR_CLIENT_ID";

  private const string password = "YOUR_CLIENT_SECRET";

  /// <summary>
  /// Blank means no token. GetToken clears it on an HTTP failure, but an order request the server
  /// rejects leaves it unchanged.
  /// </summary>
  private string _token;
  private ILogger _logger;

  public VivaWalletService(ILogger logger)
  {
    _logger = logger;
  }

  private HttpRequestHeaders GetBasicAuthHeaders()
  {
    // The Basic credential is the client id and secret joined by a colon, as ASCII bytes, then
    // Base64-encoded.
    var valueBytes = Encoding.ASCII.GetBytes($"{username}:{password}");
    var value = Convert.ToBase64String(valueBytes);

    // This HttpClient serves only to hold headers; its DefaultRequestHeaders are returned and
    // copied into the client in GetToken.
    var client = new HttpClient();

    client.DefaultRequestHeaders.Accept.Add(
      new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded")
    );

    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", value);

    return client.DefaultRequestHeaders;
  }

  /// <summary>
  /// OAuth 2.0 authentication implementation using Basic Auth
  /// </summary>
  /// <returns></returns>
  public async Task<bool> GetToken()
  {
    try
    {
      using (var client = new HttpClient())
      {
        client.BaseAddress = new Uri($"{VIVAWALLET_ACCOUNTS_URL}");

        //Add HTTP Basic authentication headers
        var basicAuthHeaders = GetBasicAuthHeaders();
        if (basicAuthHeaders != null)
        {
          // Clearing first and then copying means the token request carries only the Accept and
          // Basic Authorization headers built above.
          client.DefaultRequestHeaders.Clear();
          basicAuthHeaders
            .ToList()
            .ForEach(header => client.DefaultRequestHeaders.Add(header.Key, header.Value));
        }

        var content = new StringContent(
          "grant_type=client_credentials",
          Encoding.UTF8,
          "application/x-www-form-urlencoded"
        );

        var response = await client.PostAsync(
          VivaWalletEndpoints.OAuth2,
          content
        );

        var data = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
          _logger.Information("==OAuth2== token received");

          var result = JsonConvert.DeserializeObject<OAuth2Response>(data);

          // A null result leaves _token as it was, yet the method still reports success because it
          // returns the status-code check.
          if (result != null)
          {
            _token = result.AccessToken;
          }
        }
        else
        {
          _logger.Error($"Error: {response}");
          // Clearing the token makes the next ValidateToken call try GetToken again.
          _token = string.Empty;
        }

        return response.IsSuccessStatusCode;
      }
    }
    catch (Exception ex)
    {
      // _token is left unchanged here, and false tells ValidateToken to throw.
      _logger.Error(ex, $"Error in GetToken");
      return false;
    }
  }

  private PaymentRequest GenerateOrderModel(int cents, string languageCode, string sourceCode)
  {
    var orderModel = new PaymentRequest(languageCode);
    orderModel.Amount = cents;
    orderModel.CustomerTrns = null;
    orderModel.SourceCode = sourceCode;
    // Each order gets a new random GUID as its merchant reference, so repeating a call creates a
    // separate order.
    orderModel.MerchantTrns = Guid.NewGuid().ToString();
    orderModel.CurrencyCode = 978; //EUR
    orderModel.Preauth = false;

    return orderModel;
  }

  private async Task<bool> ValidateToken()
  {
    if (string.IsNullOrWhiteSpace(_token))
    {
      var authResult = await GetToken();

      if (!authResult)
      {
        _logger.Error($"Error getting token");
        // The calling public method catches this exception, so it returns its fallback value
        // without sending its request.
        throw new Exception($"Error getting token");
      }
    }

    return true;
  }

  public async Task<long?> Purchase(int cents, string languageCode, string sourceCode)
  {
    try
    {
      await ValidateToken();

      var orderModel = GenerateOrderModel(cents, languageCode, sourceCode);

      var paymentOrderRequest = new HttpRequestMessage(
        HttpMethod.Post,
        VivaWalletEndpoints.PaymentOrder
      );
      paymentOrderRequest.Headers.Authorization = new AuthenticationHeaderValue(
        "Bearer",
        _token
      );
      paymentOrderRequest.Content = new StringContent(
        JsonConvert.SerializeObject(orderModel),
        Encoding.UTF8,
        "application/json"
      );

      using (var client = new HttpClient())
      {
        client.BaseAddress = new Uri($"{VIVAWALLET_API_URL}");

        var response = await client.SendAsync(paymentOrderRequest);

        var data = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
          var result = JsonConvert.DeserializeObject<PaymentOrderResponse>(data);

          if (result != null)
          {
            // Returns the server's order code. Every failure path falls through to 0 rather than
            // null, so callers must treat 0 as "no order".
            return result.OrderCode;
          }

          // Reached only when a successful response deserializes to null, so the raw body is
          // logged for inspection.
          _logger.Information($"==Purchase== {data}");
        }
        else
        {
          _logger.Error($"Error: {response}");
        }
      }
    }
    catch (Exception ex)
    {
      _logger.Error(ex, $"Error creating payment order");
    }

    return 0;
  }

  public async Task<OrderRetrieveResponse> GetOrderInfo(long orderCode)
  {
    try
    {
      await ValidateToken();

      var paymentOrderRequest = new HttpRequestMessage(
        HttpMethod.Get,
        VivaWalletEndpoints.GetRetrieveOrder(orderCode.ToString())
      );
      paymentOrderRequest.Headers.Authorization = new AuthenticationHeaderValue(
        "Bearer",
        _token
      );

      using (var client = new HttpClient())
      {
        client.BaseAddress = new Uri($"{VIVAWALLET_API_URL}");

        var response = await client.SendAsync(paymentOrderRequest);

        var data = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
          var result = JsonConvert.DeserializeObject<OrderRetrieveResponse>(data);

          _logger.Information($"==GetOrderInfo== {data}");

          // The deserialized result is returned as it is, so it can be null for an empty body;
          // HTTP errors and exceptions give NullInstance instead.
          return result;
        }
        else
        {
          _logger.Error($"Error: {response}");
        }
      }
    }
    catch (Exception ex)
    {
      _logger.Error(ex, $"Error retrieving order data");
    }

    return OrderRetrieveResponse.NullInstance;
  }

  /// <summary>
  /// Cancel Payment Order if its unpaid or RefundOnCardForOrder
  /// </summary>
  /// <param name="reference"></param>
  /// <param name="returnAmountCents"></param>
  /// <returns></returns>
  public async Task<CancelResponse> Refund(string reference, int returnAmountCents)
  {
    try
    {
      await ValidateToken();

      // Cancels by sending DELETE to api/orders/{reference}, the same path GetOrderInfo reads with
      // GET.
      var refundRequest = new HttpRequestMessage(
        HttpMethod.Delete,
        VivaWalletEndpoints.GetCancelPaymentOrder(reference)
      );
      refundRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);

      using (var client = new HttpClient())
      {
        client.BaseAddress = new Uri($"{VIVAWALLET_API_URL}");

        var response = await client.SendAsync(refundRequest);

        var data = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
          _logger.Information($"==Refund== {data}");

          var result = JsonConvert.DeserializeObject<CancelResponse>(data);

          if (result != null)
          {
            return result;
          }
        }
        else
        {
          _logger.Error($"Error: {response}");
        }
      }
    }
    catch (Exception ex)
    {
      _logger.Error(ex, $"Error canceling payment order");
    }

    return CancelResponse.NullInstance;
  }
}

namespace Bravanor.TPAs.VivaWallet
{
  public static class VivaWalletEndpoints
  {
    // Endpoint for OAuth 2.0 token service
    public const string OAuth2 = "connect/token";

    //Endpoint for Payment order requests, using `POST` HTTPS request.
    public const string PaymentOrder = "checkout/v2/orders";

    /// <summary>
    /// Same path as GetRetrieveOrder. The HTTP method tells them apart: DELETE cancels, GET reads.
    /// </summary>
    public static string GetCancelPaymentOrder(string orderCode)
    {
      return $"api/orders/{orderCode}";
    }

    public static string GetRetrieveOrder(string orderCode)
    {
      return $"api/orders/{orderCode}";
    }

    //Endpoint for retrieving a transaction based on TransactionId, using `GET` HTTPS request.
    public const string RetrieveTransaction = "checkout/v2/transactions/{transactionId}";
  }
}

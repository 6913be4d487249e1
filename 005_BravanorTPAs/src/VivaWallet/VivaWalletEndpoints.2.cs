/*
 * Holds the relative paths used against the Viva Wallet accounts and API hosts. Cancelling an
 * order and retrieving one share a single path and differ only by HTTP method.
 */
namespace Bravanor.TPAs.VivaWallet
{
    public static class VivaWalletEndpoints
    {
        public const string OAuth2 = "connect/token";
        public const string PaymentOrder = "checkout/v2/orders";
        public const string RetrieveTransaction = "checkout/v2/transactions/{transactionId}";

        public static string GetCancelPaymentOrder(string orderCode) => $"api/orders/{orderCode}";

        public static string GetRetrieveOrder(string orderCode) => $"api/orders/{orderCode}";
    }
}

/*
 * Declares asynchronous payment operations: payment and refund at a numbered posto, status lookup
 * by transaction id and type, and webhook creation and status for a revendedorId. Each operation
 * returns its own response type.
 */
using System.Threading.Tasks;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.EvraRa.Interface;

public interface IZSPayService
{
    Task<EvraRaPaymentResponse> ProcessPaymentAsync(decimal amount, int posto);
    Task<EvraRaRefundResponse> ProcessRefundAsync(string transactionId, decimal amount, int posto);
    Task<EvraRaStatusResponse> GetStatusAsync(string transactionId, TransactionType transactionType);
    Task<EvraRaWebhookCreateResponseRoot> CreateWebhookAsync(string apiKey, string apiSecret, string merchantId, string revendedorId);
    Task<EvraRaWebhookStatusResponse> StatusWebhookAsync(string revendedorId);
}

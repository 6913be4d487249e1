/*
 * Asynchronous contract for payments, refunds and status lookups; GetStatusAsync returns whatever
 * response type the caller names in T.
 */
using System.Threading.Tasks;
using Bravanor.TPAs.EvraRa.Request;
using Bravanor.TPAs.EvraRa.Response;

namespace Bravanor.TPAs.EvraRa.Interface
{
    public interface IZSPayService
    {
        Task<EvraRaPaymentResponse> ProcessPaymentAsync(decimal amount);
        Task<EvraRaRefundResponse> ProcessRefundAsync(string transactionId, decimal amount, int posto);
        Task<T> GetStatusAsync<T>(string transactionId, TransactionType transactionType);
    }
}

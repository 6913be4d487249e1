/*
 * Contract for driving a payment terminal. Initialize builds an ITPA from a request and a state.
 * GetMyState reports status overall or for one id. The Execute methods run terminal operations
 * such as purchase, refund, opening and closing periods, supervisor and maintenance modes,
 * connecting and cancelling. Device-management calls for pairing and for listing devices and
 * locations return untyped results that may be null.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;

namespace Bravanor.Ports.Service;

[Guid("BA9F8CE8-99BD-4ED5-AE64-46B0C0539B18")]
public interface IZSTPAService
{
    ITPA Initialize(TPARequest request, ITPAState state);

    TPAResponse GetMyState();
    TPAResponse GetMyState(string id);

    Task ExecuteSupervisorModeAsync(TPARequest tpaRequest);

    Task ExecutePurchaseAsync(TPARequest tpaRequest);

    Task ExecuteRefundAsync(TPARequest tpaRequest);

    Task ExecuteOpenPeriodAsync(TPARequest tpaRequest);

    Task ExecuteClosePeriodAsync(TPARequest tpaRequest);

    Task ExecuteMaintenanceModeAsync(TPARequest tpaRequest);

    Task ExecuteLastTransactionAsync(TPARequest tpaRequest);

    Task<bool> ExecuteConnectAsync(TPARequest tpaRequest);

    Task<TPADetails> ExecuteDetailsAsync(string tpaModel, string deviceIp);

    /// <summary>
    /// Callers can ask whether a model supports cancellation before calling ExecuteCancelAsync.
    /// </summary>
    Task<bool> ExecuteSupportsCancellationAsync(string tpaModel);
    Task<bool> ExecuteCancelAsync(TPARequest tpaRequest);
    Task<bool> ExecuteRemoveDeviceAsync(TPARequest tpaRequest);
    Task<object?> ExecutePairDeviceAsync(TPARequest tpaRequest);
    Task<object?> ExecuteGetDevicesAsync(TPARequest tpaRequest);
    Task<object?> ExecuteGetLocationsAsync(TPARequest tpaRequest);
}

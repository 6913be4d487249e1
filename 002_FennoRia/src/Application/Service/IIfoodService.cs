/*
 * Declares the marketplace calls the services make: merchant status and listing, store
 * interruptions, event polling with acknowledgment, fetching an order, and each step of an order's
 * status and cancellation. Calls that return data use GenericResult<T> with the payload in Result.
 * The others return GenericSimpleResult, whose Success and Json carry the outcome and the raw
 * response.
 */
using FennoRia.Application.Utils;
using FennoRia.Domain.Entities;

namespace FennoRia.Application.Service;

public interface IIfoodService
{
    GenericResult<MerchantStatus> MerchantState(string merchant);
    GenericResult<List<merchant>> MerchantList();
    GenericResult<merchant> GetMerchant(string merchantId);
    GenericResult<List<Interruption>> InterruptionList(string merchant);
    GenericSimpleResult AddInterruption(string merchant, Interruption interruption);
    GenericSimpleResult RemoveInterruption(string merchant, string interruptionId);
    /// <summary>
    /// Takes all merchant ids in one call and returns their events as one list.
    /// </summary>
    GenericResult<List<poolingEvent>> EventPolling(List<string> merchants);
    GenericSimpleResult EventAcknowledgment(List<EventAcknowledgment> events);
    GenericResult<Order> Orders(string reference);
    GenericSimpleResult OrdersConfirmation(string reference);
    GenericSimpleResult OrdersReadyToPickup(string reference);
    GenericSimpleResult OrdersStartPreparation(string reference);
    GenericSimpleResult OrdersDispatch(string reference);
    GenericSimpleResult CancellationRequested(string reference, string code, string detail);
    GenericSimpleResult CancellationAccepted(string reference);
    GenericSimpleResult CancellationDenied(string reference);
}

// Stand-in for the payment SDK's listener and event types (see PaymentSdk.cs).
namespace VerifoneSdk
{
    public class CommerceEvent
    {
        public string? Type { get; set; }
        public string? Message { get; set; }
        public int Status { get; set; }
    }

    public class Status : CommerceEvent { }

    public class PaymentCompletedEvent : CommerceEvent
    {
        public Payment? Payment { get; set; }
        public Transaction? Transaction { get; set; }

        /// <summary>
        /// Acknowledges the event to the terminal.
        /// </summary>
        public CommerceEvent GenerateTransactionEventResponse() => new() { Type = Type, Status = Status };
    }

    public class AmountAdjustedEvent : CommerceEvent { }
    public class BasketAdjustedEvent : CommerceEvent { }
    public class BasketEvent : CommerceEvent { }
    public class CardInformationReceivedEvent : CommerceEvent { }
    public class DeviceManagementEvent : CommerceEvent { }
    public class DeviceVitalsInformationEvent : CommerceEvent { }
    public class HostAuthorizationEvent : CommerceEvent { }
    public class HostFinalizeTransactionEvent : CommerceEvent { }
    public class LoyaltyReceivedEvent : CommerceEvent { }
    public class NotificationEvent : CommerceEvent { }
    public class PinEvent : CommerceEvent { }
    public class PrintEvent : CommerceEvent { }
    public class ReceiptDeliveryMethodEvent : CommerceEvent { }
    public class ReconciliationEvent : CommerceEvent { }
    public class ReconciliationsListEvent : CommerceEvent { }
    public class ScannerDataEvent : CommerceEvent { }
    public class ScannerStateEvent : CommerceEvent { }
    public class StoredValueCardEvent : CommerceEvent { }
    public class ConfigurationRequestEvent : CommerceEvent { }
    public class TransactionEvent : CommerceEvent { }
    public class TransactionQueryEvent : CommerceEvent { }
    public class UserInputEvent : CommerceEvent { }

    /// <summary>
    /// Receives the SDK's events; every handler does nothing unless overridden.
    /// </summary>
    public abstract class CommerceListener2
    {
        public virtual void HandleCommerceEvent(CommerceEvent sdkEvent) { }
        public virtual void HandlePaymentCompletedEvent(PaymentCompletedEvent sdkEvent) { }
        public virtual void HandleStatus(Status sdkEvent) { }
        public virtual void HandleAmountAdjustedEvent(AmountAdjustedEvent sdkEvent) { }
        public virtual void HandleBasketAdjustedEvent(BasketAdjustedEvent sdkEvent) { }
        public virtual void HandleBasketEvent(BasketEvent sdkEvent) { }
        public virtual void HandleCardInformationReceivedEvent(CardInformationReceivedEvent sdkEvent) { }
        public virtual void HandleDeviceManagementEvent(DeviceManagementEvent sdkEvent) { }
        public virtual void HandleDeviceVitalsInformationEvent(DeviceVitalsInformationEvent sdkEvent) { }
        public virtual void HandleHostAuthorizationEvent(HostAuthorizationEvent sdkEvent) { }
        public virtual void HandleHostFinalizeTransactionEvent(HostFinalizeTransactionEvent sdkEvent) { }
        public virtual void HandleLoyaltyReceivedEvent(LoyaltyReceivedEvent sdkEvent) { }
        public virtual void HandleNotificationEvent(NotificationEvent sdkEvent) { }
        public virtual void HandlePinEvent(PinEvent sdkEvent) { }
        public virtual void HandlePrintEvent(PrintEvent sdkEvent) { }
        public virtual void HandleReceiptDeliveryMethodEvent(ReceiptDeliveryMethodEvent sdkEvent) { }
        public virtual void HandleReconciliationEvent(ReconciliationEvent sdkEvent) { }
        public virtual void HandleReconciliationsListEvent(ReconciliationsListEvent sdkEvent) { }
        public virtual void HandleScannerDataEvent(ScannerDataEvent sdkEvent) { }
        public virtual void HandleScannerStateEvent(ScannerStateEvent sdkEvent) { }
        public virtual void HandleStoredValueCardEvent(StoredValueCardEvent sdkEvent) { }
        public virtual void HandleTerminalConfigRequestEvent(ConfigurationRequestEvent sdkEvent) { }
        public virtual void HandleTransactionEvent(TransactionEvent sdkEvent) { }
        public virtual void HandleTransactionQueryEvent(TransactionQueryEvent sdkEvent) { }
        public virtual void HandleUserInputEvent(UserInputEvent sdkEvent) { }
    }
}

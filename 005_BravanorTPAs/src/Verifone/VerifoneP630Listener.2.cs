/*
 * Receives Verifone SDK callbacks during a P630 session and turns them into calls on the shared
 * ITPAState: most events only forward their message as Processing, while
 * HandlePaymentCompletedEvent decides the outcome, storing receipts and content and calling
 * Success or Failure. Handlers that branch on the event type wrap their work in try/catch and only
 * log exceptions, so an exception inside HandlePaymentCompletedEvent leaves the state with no
 * Success or Failure. Logging goes through DoLog, which skips the call when no logger was
 * supplied.
 */
using System;
using Newtonsoft.Json;
using Serilog;
using VerifoneSdk;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

internal class VerifoneP630Listener : CommerceListener2
{
    private readonly ITPAState _state;
    private readonly ILogger _logger;

    /// <summary>
    /// The state must not be null, since every handler calls it directly; a null logger is
    /// tolerated by DoLog.
    /// </summary>
    public VerifoneP630Listener(ITPAState state, ILogger logger)
    {
        _state = state;
        _logger = logger;
    }

    /// <summary>
    /// Like most handlers below, this forwards the event text as an in-progress update and never
    /// ends the operation.
    /// </summary>
    public override void HandleAmountAdjustedEvent(AmountAdjustedEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleBasketAdjustedEvent(BasketAdjustedEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleBasketEvent(BasketEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleCardInformationReceivedEvent(CardInformationReceivedEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleCommerceEvent(CommerceEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleDeviceManagementEvent(DeviceManagementEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleDeviceVitalsInformationEvent(DeviceVitalsInformationEvent sdkEvent)
    {
        try
        {
            // Type and message are logged for every vitals event, whatever its type.
            DoLog("===" + sdkEvent.Type + "===");
            DoLog("Message: " + sdkEvent.Message);
            // Only events whose Type is exactly DEVICE_VITALS_INFORMATION_EVENT reach the state.
            if (sdkEvent.Type == @"DEVICE_VITALS_INFORMATION_EVENT")
            {
                this._state.Processing(sdkEvent.Message);
            }
        }
        catch (System.Exception exc)
        {
            DoLog("## HandleDeviceVitalsInformationEvent ## " + exc.Message);
        }
    }

    public override void HandleHostAuthorizationEvent(HostAuthorizationEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleHostFinalizeTransactionEvent(HostFinalizeTransactionEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleLoyaltyReceivedEvent(LoyaltyReceivedEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleNotificationEvent(NotificationEvent sdkEvent)
    {
        try
        {
            DoLog("===" + sdkEvent.Type + "===");
            // Notifications with another type or a null message are logged by type only and not
            // forwarded.
            if ((sdkEvent.Type == @"NOTIFICATION_EVENT") && (sdkEvent.Message != null))
            {
                DoLog("Message: " + sdkEvent.Message);
                this._state.Processing(sdkEvent.Message);
            }
        }
        catch (System.Exception exc)
        {
            DoLog("## HandleNotificationEvent ## " + exc.Message);
        }
    }

    public override void HandlePaymentCompletedEvent(PaymentCompletedEvent sdkEvent)
    {
        try
        {
            DoLog("===" + sdkEvent.Type + "===");
            DoLog($"Status: {sdkEvent.Status}");
            DoLog("Message: " + sdkEvent.Message);
            Payment payment;
            // Only two event types are handled; any other Type is logged and ignored, leaving the
            // state unchanged.
            switch (sdkEvent.Type)
            {
                case @"TRANSACTION_PAYMENT_COMPLETED":
                    DoLog("TRANSACTION_PAYMENT_COMPLETED: " + JsonConvert.SerializeObject(sdkEvent));
                    // A non-zero Status fails with the event message; a zero Status with no
                    // AuthResult also fails with that message, and any result other than
                    // SUCCESSFUL, partial authorization included, fails with the payment's
                    // response text.
                    if (sdkEvent.Status == 0)
                    {
                        payment = sdkEvent.Payment;
                        DoLog("Payment: {Payment}", JsonConvert.SerializeObject(payment));
                        if (payment.AuthResult != null)
                        {
                            // AuthResult is nullable and the null case goes to the outer else, so
                            // this comparison only sees a value.
                            if (payment.AuthResult == AuthorizationResult.SUCCESSFUL)
                            {
                                if (payment.Receipts != null)
                                {
                                    // Each receipt is set only when present; a missing dictionary
                                    // or key leaves that receipt unset without failing the
                                    // payment.
                                    if (payment.Receipts.TryGetValue(ReceiptType.CUSTOMER, out Receipt customerReceipt))
                                    {
                                        this._state.SetCustomerReceipt(customerReceipt.AsPlainText);
                                    }

                                    if (payment.Receipts.TryGetValue(ReceiptType.MERCHANT, out Receipt merchantReceipt))
                                    {
                                        this._state.SetMerchantReceipt(merchantReceipt.AsPlainText);
                                    }
                                }

                                // In this path the reference comes from AppSpecificData, while
                                // TRANSACTION_ENDED uses RetrievalReferenceNumber.
                                VerifoneContentResponse verifoneResponse = new VerifoneContentResponse()
                                {
                                    AuthCode = payment.AuthCode,
                                    ReferenceNumber = payment.AppSpecificData,
                                    Timestamp = payment.Timestamp
                                };
                                // Signature bytes, when present, are sent as Base64; otherwise the
                                // field serializes as null.
                                string signature = payment.Signature != null
                                    ? System.Convert.ToBase64String(payment.Signature.Data)
                                    : null;
                                // Content is a JSON object with an empty string replacing a null
                                // reference, so with neither value present it is
                                // {"ReferenceNumber":"","Signature":null}.
                                var content = JsonConvert.SerializeObject(
                                    new
                                    {
                                        ReferenceNumber = verifoneResponse.ReferenceNumber != null
                                            ? verifoneResponse.ReferenceNumber
                                            : "",
                                        Signature = signature
                                    });
                                this._state.SetContent(content).Success(payment.AuthResponseText);
                            }
                            else
                            {
                                this._state.Failure(payment.AuthResponseText);
                            }
                        }
                        else
                        {
                            this._state.Failure(sdkEvent.Message);
                        }
                    }
                    else
                    {
                        this._state.Failure(sdkEvent.Message);
                    }

                    break;
                case @"TRANSACTION_ENDED":
                    DoLog("TRANSACTION_ENDED: " + JsonConvert.SerializeObject(sdkEvent));
                    if (sdkEvent.Status == 0)
                    {
                        // Prefers the first payment of the attached transaction; a Transaction
                        // with an empty Payments list throws here, is caught below, and skips
                        // GenerateTransactionEventResponse.
                        payment = sdkEvent.Transaction != null
                            ? sdkEvent.Transaction.Payments[0]
                            : sdkEvent.Payment;
                        DoLog("Payment: {Payment}", JsonConvert.SerializeObject(payment));
                        // With Status 0 and no AuthResult nothing is reported; SUCCESSFUL and
                        // PARTIALLY_AUTHORIZED both count as approved and anything else fails with
                        // the response text.
                        if (payment.AuthResult != null)
                        {
                            // Value cannot throw here because null was excluded just above.
                            AuthorizationResult authResult = payment.AuthResult.Value;
                            if ((authResult == AuthorizationResult.SUCCESSFUL) ||
                                (authResult == AuthorizationResult.PARTIALLY_AUTHORIZED))
                            {
                                if (payment.Receipts != null)
                                {
                                    if (payment.Receipts.TryGetValue(ReceiptType.CUSTOMER, out Receipt customerReceipt))
                                    {
                                        this._state.SetCustomerReceipt(customerReceipt.AsPlainText);
                                    }

                                    if (payment.Receipts.TryGetValue(ReceiptType.MERCHANT, out Receipt merchantReceipt))
                                    {
                                        this._state.SetMerchantReceipt(merchantReceipt.AsPlainText);
                                    }
                                }

                                var verifoneResponse = new VerifoneContentResponse()
                                {
                                    AuthCode = payment.AuthCode,
                                    ReferenceNumber = payment.RetrievalReferenceNumber,
                                    Timestamp = payment.Timestamp
                                };
                                // Unlike the payment-completed path, content here is the bare
                                // retrieval reference number string, not a JSON object, and no
                                // signature is included.
                                this._state.SetContent(verifoneResponse.ReferenceNumber).Success(payment.AuthResponseText);
                            }
                            else
                            {
                                this._state.Failure(payment.AuthResponseText);
                            }
                        }
                    }
                    else
                    {
                        // Every non-zero Status, -11 included, fails with the event message.
                        if (sdkEvent.Status == -11)
                        {
                            this._state.Failure(sdkEvent.Message);
                        }
                        else
                        {
                            this._state.Failure(sdkEvent.Message);
                        }
                    }
                    // Runs after every TRANSACTION_ENDED outcome that did not throw, failures
                    // included, and is never run for TRANSACTION_PAYMENT_COMPLETED.
                    sdkEvent.GenerateTransactionEventResponse();
                    break;
            }
        }
        catch (System.Exception exc)
        {
            DoLog("## HandlePaymentCompletedEvent ## " + exc.Message);
        }
    }

    public override void HandlePinEvent(PinEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandlePrintEvent(PrintEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleReceiptDeliveryMethodEvent(ReceiptDeliveryMethodEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleReconciliationEvent(ReconciliationEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleReconciliationsListEvent(ReconciliationsListEvent sdkEvent)
    {
        // Also writes to the console, outside the logger.
        Console.WriteLine("HandleReconciliationsListEvent: " + sdkEvent.Message);
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleScannerDataEvent(ScannerDataEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleScannerStateEvent(ScannerStateEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleStatus(Status status)
    {
        try
        {
            DoLog("===" + status.Type + "===");
            // Only STATUS_INITIALIZED and STATUS_TEARDOWN are forwarded; other status types are
            // logged and dropped.
            switch (status.Type)
            {
                case @"STATUS_INITIALIZED":
                    this._state.Processing(status.Message);
                    break;
                case @"STATUS_TEARDOWN":
                    this._state.Processing(status.Message);
                    break;
            }
        }
        catch (System.Exception exc)
        {
            DoLog("## HandleStatus ## " + exc.Message);
        }
    }

    public override void HandleStoredValueCardEvent(StoredValueCardEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleTerminalConfigRequestEvent(ConfigurationRequestEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleTransactionEvent(TransactionEvent sdkEvent)
    {
        try
        {
            DoLog("===" + sdkEvent.Type + "===");
            // Four types forward their message; SESSION_ENDED and any unlisted type change
            // nothing.
            switch (sdkEvent.Type)
            {
                case @"LOGIN_COMPLETED":
                    this._state.Processing(sdkEvent.Message);
                    break;
                case @"LOGOUT_COMPLETED":
                    this._state.Processing(sdkEvent.Message);
                    break;
                case @"SESSION_STARTED":
                    this._state.Processing(sdkEvent.Message);
                    break;
                case @"TRANSACTION_NOTIFICATION":
                    this._state.Processing(sdkEvent.Message);
                    break;
                case @"SESSION_ENDED":
                    break;
            }
        }
        catch (System.Exception exc)
        {
            DoLog("## HandleTransactionEvent ## " + exc.Message);
        }
    }

    public override void HandleTransactionQueryEvent(TransactionQueryEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    public override void HandleUserInputEvent(UserInputEvent sdkEvent)
    {
        this._state.Processing(sdkEvent.Message);
    }

    /// <summary>
    /// The optional value fills a single template hole, as in "Payment: {Payment}"; other callers
    /// pass ready-built text with no hole and a null value.
    /// </summary>
    private void DoLog(string messageTemplate, string? propertyValue = null)
    {
        if (_logger != null)
        {
            this._logger.Information(messageTemplate, propertyValue);
        }
    }
}

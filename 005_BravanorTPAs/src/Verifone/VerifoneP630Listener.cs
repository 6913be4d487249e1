/*
 * Receives callbacks from the Verifone SDK and turns them into calls on the shared ITPAState,
 * which tracks the progress and result of the current terminal operation. Most events just forward
 * their message to Processing as progress updates. Payment completion is where the outcome is
 * decided. An approved payment stores the customer and merchant receipts, then the content, then
 * Success, while any other result ends in Failure. A few handlers check the event type or message
 * first, log through Serilog and catch exceptions so a fault is only logged; handlers without a
 * try block let exceptions from ITPAState propagate to the SDK.
 */
using Serilog;
using System;
using System.Security.Policy;
using System.Text.Json;
using VerifoneSdk;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

internal class VerifoneP630Listener : CommerceListener2
{
    /// <summary>
    /// State object shared with the code that started the operation; every handler writes progress
    /// or results into it.
    /// </summary>
    private readonly ITPAState _state;
    /// <summary>
    /// May be null; DoLog then skips logging.
    /// </summary>
    private readonly ILogger _logger;

    public VerifoneP630Listener(ITPAState state, ILogger logger)
    {
        _state = state;
        _logger = logger;
    }

    /// <summary>
    /// Pass-through handlers like this one report the event's message as progress and never set
    /// Success or Failure.
    /// </summary>
    public override void HandleAmountAdjustedEvent(AmountAdjustedEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleBasketAdjustedEvent(BasketAdjustedEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleBasketEvent(BasketEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleCardInformationReceivedEvent(CardInformationReceivedEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleCommerceEvent(CommerceEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleDeviceManagementEvent(DeviceManagementEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    /// <summary>
    /// Logs every vitals event but forwards it only when the type matches, so other types arriving
    /// through this callback are logged and dropped.
    /// </summary>
    public override void HandleDeviceVitalsInformationEvent(DeviceVitalsInformationEvent sdkEvent)
    {
        try
        {
            DoLog($"==={sdkEvent.Type}===");
            DoLog($"Message: {sdkEvent.Message}");

            if (sdkEvent.Type == "DEVICE_VITALS_INFORMATION_EVENT")
            {
                _state.Processing(sdkEvent.Message);
            }
        }
        catch (Exception ex)
        {
            DoLog($"## HandleDeviceVitalsInformationEvent ## {ex.Message}");
        }
    }

    public override void HandleHostAuthorizationEvent(HostAuthorizationEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleHostFinalizeTransactionEvent(HostFinalizeTransactionEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleLoyaltyReceivedEvent(LoyaltyReceivedEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleNotificationEvent(NotificationEvent sdkEvent)
    {
        try
        {
            DoLog($"==={sdkEvent.Type}===");

            // Null messages are not forwarded, so Processing never receives null from this
            // handler.
            if (sdkEvent.Type == "NOTIFICATION_EVENT" && sdkEvent.Message != null)
            {
                DoLog($"Message: {sdkEvent.Message}");
                _state.Processing(sdkEvent.Message);
            }
        }
        catch (Exception ex)
        {
            DoLog($"## HandleNotificationEvent ## {ex.Message}");
        }
    }

    /// <summary>
    /// Handles two completion paths. TRANSACTION_PAYMENT_COMPLETED accepts only Approved and sends
    /// JSON content, while TRANSACTION_ENDED also accepts CardChangeApproved and sends the bare
    /// reference string. Any other event type is logged and ignored, and a thrown exception leaves
    /// the state with neither Success nor Failure.
    /// </summary>
    public override void HandlePaymentCompletedEvent(PaymentCompletedEvent sdkEvent)
    {
        try
        {
            DoLog($"==={sdkEvent.Type}===");
            DoLog($"Status: {sdkEvent.Status}");
            DoLog($"Message: {sdkEvent.Message}");

            switch (sdkEvent.Type)
            {
                case "TRANSACTION_PAYMENT_COMPLETED":
                    DoLog($"TRANSACTION_PAYMENT_COMPLETED: {Newtonsoft.Json.JsonConvert.SerializeObject(sdkEvent)}");

                    // Only a status of 0 goes on to check the authorization result; any nonzero
                    // status ends in Failure with the event message.
                    if (sdkEvent.Status == 0)
                    {
                        var payment = sdkEvent.Payment;

                        DoLog("Payment: {Payment}", Newtonsoft.Json.JsonConvert.SerializeObject(payment));
                        // A missing authorization result fails with the event's message rather
                        // than the payment's response text.
                        if (payment.AuthResult != null)
                        {
                            if (payment.AuthResult == AuthorizationResult.Approved)
                            {
                                if (payment.Receipts != null)
                                {
                                    // Receipts are stored before Success so they are already set
                                    // when the outcome is reported; a missing receipt type is
                                    // skipped without error.
                                    if (payment.Receipts.TryGetValue(ReceiptType.CustomerReceipt, out Receipt customerReceipt))
                                    {
                                    // colocar o valor do "customerReceipt.AsPlainText" na string do recibo de Cliente
                                        _state.SetCustomerReceipt(customerReceipt.AsPlainText);
                                    }
                                    if (payment.Receipts.TryGetValue(ReceiptType.MerchantReceipt, out Receipt merchantReceipt))
                                    {
                                    // colocar o valor do "merchantReceipt.AsPlainText" na string do recibo do Merchant
                                    _state.SetMerchantReceipt(merchantReceipt.AsPlainText);
                                }
                                }

                                // Signature bytes become Base64 text; with no signature the field
                                // serializes as null.
                                string signatureBase64 = payment.Signature != null ? Convert.ToBase64String(payment.Signature.Data) : null;
                                // In this path the reference comes from AppSpecificData, whereas
                                // TRANSACTION_ENDED uses RetrievalReferenceNumber; the auth code
                                // and timestamp are collected, but only the reference goes into
                                // the content.
                                VerifoneContentResponse verifoneContentResponse = new VerifoneContentResponse
                                {
                                    AuthCode = payment.AuthCode,
                                    ReferenceNumber = payment.AppSpecificData,
                                    Timestamp = payment.Timestamp
                                };
                                // Content is a JSON object, for example
                                // {"reference":"","signature":null} when neither value is present;
                                // a null reference becomes an empty string, but a null signature
                                // stays null.
                                string value = Newtonsoft.Json.JsonConvert.SerializeObject(new
                                {
                                    reference = (verifoneContentResponse.ReferenceNumber) != null ? verifoneContentResponse.ReferenceNumber : "",
                                    signature = signatureBase64
                                });

                                // SetContent must come first, since Success is called on the
                                // object it returns.
                                _state.SetContent(value).Success(payment.AuthResponseText);
                            }
                            else
                            {
                                _state.Failure(payment.AuthResponseText);
                            }
                        }
                        else
                        {
                            _state.Failure(sdkEvent.Message);
                        }
                    }
                    else
                    {
                        _state.Failure(sdkEvent.Message);
                    }
                    break;
                case "TRANSACTION_ENDED":
                    DoLog($"TRANSACTION_ENDED: {Newtonsoft.Json.JsonConvert.SerializeObject(sdkEvent)}");

                    if (sdkEvent.Status == 0)
                    {
                        Payment payment;
                        if (sdkEvent.Transaction != null)
                        {
                            // With a Transaction present, only its first payment is used; an empty
                            // Payments list throws, and the catch logs it without setting Failure.
                            payment = sdkEvent.Transaction.Payments[0];
                        }
                        else
                        {
                            payment = sdkEvent.Payment;
                        }

                        DoLog("Payment: {Payment}", Newtonsoft.Json.JsonConvert.SerializeObject(payment));
                        if (payment.AuthResult != null)
                        {
                            switch (payment.AuthResult)
                            {
                                // Card-change approvals count as approved here, unlike in the
                                // TRANSACTION_PAYMENT_COMPLETED path.
                                case AuthorizationResult.Approved:
                                case AuthorizationResult.CardChangeApproved:
                                    if (payment.Receipts != null)
                                    {
                                        if (payment.Receipts.TryGetValue(ReceiptType.CustomerReceipt, out Receipt customerReceipt))
                                        {
                                            _state.SetCustomerReceipt(customerReceipt.AsPlainText);
                                        }
                                        if (payment.Receipts.TryGetValue(ReceiptType.MerchantReceipt, out Receipt merchantReceipt))
                                        {
                                            _state.SetMerchantReceipt(merchantReceipt.AsPlainText);
                                        }
                                    }
                                    VerifoneContentResponse verifoneContentResponse = new VerifoneContentResponse
                                    {
                                        AuthCode = payment.AuthCode,
                                        ReferenceNumber = payment.RetrievalReferenceNumber,
                                        Timestamp = payment.Timestamp
                                    };

                                    // Content here is the plain retrieval reference, which may be
                                    // null, not the JSON object the other path builds.
                                    _state.SetContent(verifoneContentResponse.ReferenceNumber).Success(payment.AuthResponseText);
                                    break;
                                default:
                                    _state.Failure(payment.AuthResponseText);
                                    break;
                            }
                        }
                        else
                        {
                            _state.Failure(sdkEvent.Message);
                        }
                    }
                    else
                    {
                        // Status -11 and every other nonzero value both end in Failure with the
                        // event message.
                        if (sdkEvent.Status == -11)
                        {
                            _state.Failure(sdkEvent.Message);
                        }
                        else
                        {
                            _state.Failure(sdkEvent.Message);
                        }
                    }
                    
                    // Runs after every outcome of this branch, success or failure, but is skipped
                    // if an earlier step threw.
                    sdkEvent.GenerateTransactionEventResponse();
                    break;
            }
        }
        catch (Exception ex)
        {
            DoLog($"## HandlePaymentCompletedEvent ## {ex.Message}");
        }
    }

    public override void HandlePinEvent(PinEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandlePrintEvent(PrintEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleReceiptDeliveryMethodEvent(ReceiptDeliveryMethodEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleReconciliationEvent(ReconciliationEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleReconciliationsListEvent(ReconciliationsListEvent sdkEvent)
    {
        // Also writes to the console, outside Serilog.
        Console.WriteLine("HandleReconciliationsListEvent: " + sdkEvent.Message);
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleScannerDataEvent(ScannerDataEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleScannerStateEvent(ScannerStateEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleStatus(Status status)
    {
        try
        {
            DoLog($"==={status.Type}===");

            // Only these two status types are forwarded; any other is just logged.
            switch (status.Type)
            {
                // this must be received to indicate the SDK is connected to payment application
                case "STATUS_INITIALIZED":
                    _state.Processing(status.Message);
                    break;
                case "STATUS_TEARDOWN":
                    _state.Processing(status.Message);
                    break;
            }
        }
        catch (Exception ex)
        {
            DoLog($"## HandleStatus ## {ex.Message}");
        }
    }

    public override void HandleStoredValueCardEvent(StoredValueCardEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleTerminalConfigRequestEvent(ConfigurationRequestEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleTransactionEvent(TransactionEvent sdkEvent)
    {
        try
        {
            DoLog($"==={sdkEvent.Type}===");

            // SESSION_ENDED and unlisted types are logged but not forwarded to the state.
            switch (sdkEvent.Type)
            {
                case "LOGIN_COMPLETED":
                    _state.Processing(sdkEvent.Message);
                    break;
                case "LOGOUT_COMPLETED":
                    _state.Processing(sdkEvent.Message);
                    break;
                case "SESSION_STARTED":
                    _state.Processing(sdkEvent.Message);
                    break;
                case "TRANSACTION_NOTIFICATION":
                    _state.Processing(sdkEvent.Message);
                    break;
                case "SESSION_ENDED":
                    break;
            }
        }
        catch (Exception ex)
        {
            DoLog($"## HandleTransactionEvent ## {ex.Message}");
        }
    }

    public override void HandleTransactionQueryEvent(TransactionQueryEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    public override void HandleUserInputEvent(UserInputEvent sdkEvent)
    {
        _state.Processing(sdkEvent.Message);
    }

    /// <summary>
    /// Passes the text to Serilog as a message template. Interpolated callers put their values into
    /// the template itself, while the Payment lines fill the {Payment} placeholder through
    /// propertyValue.
    /// </summary>
    private void DoLog(string messageTemplate, string? propertyValue = null)
    {
        _logger?.Information(messageTemplate, propertyValue);
    }
}

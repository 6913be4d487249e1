/*
 * Shared payment flow for the terminal-based providers. It forwards message-type notifications and
 * payment requests to paymentProvider, and for card authorisations it first finds and connects a
 * terminal. A failed discovery or connection is reported through
 * paymentListenerHandler.onComplete, and the request is then not sent. The payment goes out as
 * JSON, together with a production flag taken from PRD and a terminal type.
 */
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.payments.wrapper.services.model;
using lorderio.mpos.framework.modifiers;
using lorderio.mpos.framework.modifiers.helpers;
using lorderio.mpos.framework.helpers.communication;

using System;
using System.Threading.Tasks;
using lorderio.mpos.sdk.services.communication.ped.providers;
using lorderio.mpos.framework.status;

namespace lorderio.mpos.sdk.payment.providers
{
    abstract class AbstractLORDERIOPaymentProvider : AbstractPaymentProvider
    {
        public AbstractLORDERIOPaymentProvider(bool mock) : base(mock)
        {
        }

        /// <summary>
        /// The overload without text forwards an empty message, so both overloads reach the same
        /// two-argument call.
        /// </summary>
        override protected void processMessageType(int type)
        {
            paymentProvider.processMessageType(type, "");
        }

        override protected void processMessageType(int type, string message)
        {
            paymentProvider.processMessageType(type, message);
        }

        override async protected Task process(PaymentInfo info)
        {
            // Only the two authorisation types need a terminal; any other type, such as PT_REFUND
            // or PT_RECONCILIATION, skips device handling.
            bool deviceInit = (info.type == PaymentType.PT_AUTHORISATION || info.type == PaymentType.PT_AUTHORISATION_WITH_CAPTURE);
            if (info.method == PaymentMethod.CARD && deviceInit)
            {
                Ped ped = null;
                // With a configured terminal list, discovery searches all of them. The found
                // terminal's own communication provider then replaces pedCommProvider, so the
                // connect below targets that terminal.
                if (pedList != null && pedList.Count != 0) {
                    ped = await PedDiscovery.discoverAll(pedList, paymentListenerHandler);

                    // exit if ped not found!
                    if (ped == null)
                    {
                        PaymentResult paymentResult = PaymentResult.Error(info, PaymentStatus.UnknownDevice);
                        paymentListenerHandler.onComplete(paymentResult);
                        return;
                    }

                    // Update the communication provider for this specific device!
                    pedCommProvider = ped.getCommunicationProvider();

                } else {
                    // Without a list, discovery runs on the current pedCommProvider, which stays
                    // in place.
                    ped = await PedDiscovery.discover(pedCommProvider, paymentListenerHandler);
                }

                // The listener sees Connecting before the attempt and Connected only after it
                // succeeds; on failure it gets a DeviceError result instead.
                paymentListenerHandler.OnStartDeviceConnectionStateChanged(ConnectionStatus.Connecting);
                if (!await pedCommProvider.connect())
                {
                    PaymentResult paymentResult = PaymentResult.Error(info, PaymentStatus.DeviceError);
                    paymentListenerHandler.onComplete(paymentResult);
                    // Will exit because connect fails.
                    return;
                }
                paymentListenerHandler.OnStartDeviceConnectionStateChanged(ConnectionStatus.Connected);

                await Task.Run(() =>
                {
                    // Task.Run moves the synchronous process call off the awaiting caller. The
                    // flag is 1 when PRD is set. The terminal type is 0 for a TCP connection,
                    // otherwise the found terminal's type.
                    paymentProvider.process(PRD ? 1 : 0, Connectivity.isTcp(pedCommProvider) ? 0 : ped.getType(), JsonBuilder<PaymentInfo>.ToJson(info));
                });
            }
            else
            {
                await Task.Run(() =>
                {
                    // A terminal type of -1 marks a request sent without a terminal.
                    paymentProvider.process(PRD ? 1 : 0, -1, JsonBuilder<PaymentInfo>.ToJson(info));
                });
            }
        }
    }
}

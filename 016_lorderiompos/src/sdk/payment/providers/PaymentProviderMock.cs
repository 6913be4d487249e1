/*
 * Simulated provider that skips terminal discovery and picks outcomes from the payment amount.
 * Card payments of 0.01 and 0.02 end at once with UnknownDevice and DeviceError results. Other
 * card payments emit the connection state changes with delays. Every request that reaches the end
 * is passed to paymentProvider with production flag 0 and terminal type -1.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.data;
using System.Threading.Tasks;
using System;
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.status;
using lorderio.mpos.framework.modifiers;

namespace lorderio.mpos.sdk.payment.providers
{
    class PaymentProviderMock : AbstractLORDERIOPaymentProvider
    {

        static private PaymentProviderMock providerInstance;

        private PaymentProviderMock(bool mock) : base(mock)
        {
        }

        static public PaymentProvider create(bool mock)
        {
            if (providerInstance == null)
            {
                providerInstance = new PaymentProviderMock(mock);
            }

            return providerInstance;
        }

        override protected HostCommunicationProvider CreateHostProvider()
        {
            return (HostCommunicationProvider)ServiceManager.Create<HostCommunicationProvider>(false);
        }

        override async protected Task process(PaymentInfo info)
        {
            // Reconciliation reads no amount and goes straight to the processing call.
            if (info.type != PaymentType.PT_RECONCILIATION)
            {

                // decide flow by amount
                string amount = "";

                if (info.method == PaymentMethod.CARD)
                {
                    // The amount is compared as text below, so a match depends on the exact string
                    // Convert.ToString produces for the amount's type.
                    amount = Convert.ToString(info.card.appTx.details.amount);
                }
                else if (info.method == PaymentMethod.MBWAY)
                {
                    amount = Convert.ToString(info.mbway.appTx.details.amount);
                }
                else if (info.method == PaymentMethod.QRCODE)
                {
                    amount = Convert.ToString(info.qrCode.appTx.details.amount);
                }
                else if (info.method == PaymentMethod.PAYMENT_REFERENCE)
                {
                    amount = Convert.ToString(info.qrCode.appTx.details.amount);
                }
                else
                {
                    // Any other method stops the call with an exception before anything is sent.
                    throw new Exception("What??");
                }


                // Refunds and non-card methods skip the simulated outcomes and the connection
                // delays.
                if (info.method == PaymentMethod.CARD  && info.type != PaymentType.PT_REFUND)
                {
                    // Its a payment
                    PaymentResult paymentResult;
                    switch (amount)
                    {
                        // Example: an amount rendered as "0.01" produces an UnknownDevice result
                        // and returns without calling paymentProvider.
                        case "0.01":
                            paymentResult = PaymentResult.Error(info, PaymentStatus.UnknownDevice);
                            paymentListenerHandler.onComplete(paymentResult);
                            return;
                        case "0.02":
                            paymentResult = PaymentResult.Error(info, PaymentStatus.DeviceError);
                            paymentListenerHandler.onComplete(paymentResult);
                            return;
                    }

                    // this is for the swap simulation
                    paymentListenerHandler.OnStartDeviceConnectionStateChanged(ConnectionStatus.Connecting);
                    // Five seconds in Connecting, then two more after Connected, so the request
                    // goes out about seven seconds after the call.
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    paymentListenerHandler.OnStartDeviceConnectionStateChanged(ConnectionStatus.Connected);
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }
            }

            // The production flag is 0 whatever PRD holds.
            await Task.Run(() =>
            {
                // -1 no ped
                paymentProvider.process(0, -1, JsonBuilder<PaymentInfo>.ToJson(info));
            });
        }
    }
}

/*
 * Turns a ProviderMode, passed as the first argument, into the matching payment provider
 * singleton.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.payments;
using lorderio.mpos.sdk.payment.providers;
using System;
using lorderio.mpos.framework.payments.options;

namespace lorderio.mpos.sdk.payment
{
    partial class PaymentProviderFactory : IClassImplProvider<PaymentProvider>
    {
        public PaymentProvider Create(params object[] list)
        {
            // At least one argument is required, and the first must be a boxed ProviderMode or the
            // cast below throws InvalidCastException.
            if (list == null || list.Length < 1)
            {
                throw new ArgumentException("wrong parameters");
            }

            ProviderMode mode = (ProviderMode)list[0];
            PaymentProvider paymentProvider = null;

            switch (mode)
            {
                case ProviderMode.MOCK:
                    // Only the mock receives true. Each provider's create keeps the first instance
                    // it builds, so this flag counts only on the first call per provider.
                    paymentProvider = PaymentProviderMock.create(true);
                    break;
                case ProviderMode.TEST:
                    paymentProvider = PaymentProviderTest.create(false);
                    break;
                case ProviderMode.LIVE:
                    paymentProvider = PaymentProviderLive.create(false);
                    break;
            }

            // A mode missing from the switch leaves the result null.
            return paymentProvider;
        }
    }
}

/*
 * Singleton provider for the test environment. Building it sets the shared static PRD flag to
 * false. It asks ServiceManager for its host provider with false, the value HttpProviderFactory
 * maps to HttpProviderTest.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.helpers.communication.support;

namespace lorderio.mpos.sdk.payment.providers
{
    class PaymentProviderTest : AbstractLORDERIOPaymentProvider
    {

        private static PaymentProviderTest providerInstance;

        private PaymentProviderTest(bool mock) : base(mock)
        {
            AbstractPaymentProvider.PRD = false;
        }

        static public PaymentProvider create(bool mock)
        {
            // Only the first call constructs the instance, so PRD is set to false only at that
            // point.
            if (providerInstance == null)
            {
                providerInstance = new PaymentProviderTest(mock);
            }

            return providerInstance;
        }

        override protected HostCommunicationProvider CreateHostProvider()
        {
            return (HostCommunicationProvider)ServiceManager.Create<HostCommunicationProvider>(false);
        }
    }
}

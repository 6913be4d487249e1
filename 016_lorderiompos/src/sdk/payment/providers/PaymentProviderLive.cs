/*
 * Singleton provider for production. Building it sets the shared static PRD flag to true. It asks
 * ServiceManager for its host provider with true, the value HttpProviderFactory maps to
 * HttpProviderLive.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.helpers.communication.support;

namespace lorderio.mpos.sdk.payment.providers
{
    class PaymentProviderLive : AbstractLORDERIOPaymentProvider
    {
        private static PaymentProviderLive providerInstance;

        private PaymentProviderLive(bool mock) : base(mock)
        {
            // PRD is static on AbstractPaymentProvider, so it holds the value set by whichever
            // provider constructor ran last.
            AbstractPaymentProvider.PRD = true;

        }

        static public PaymentProvider create(bool mock)
        {
            // Only the first call's mock argument is used; later calls return that same instance.
            if (providerInstance == null)
            {
                providerInstance = new PaymentProviderLive(mock);
            }

            return providerInstance;
        }

        override protected HostCommunicationProvider CreateHostProvider()
        {
            return (HostCommunicationProvider)ServiceManager.Create<HostCommunicationProvider>(true);
        }
    }
}

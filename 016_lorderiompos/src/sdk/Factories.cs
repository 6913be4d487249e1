using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.services.communication.host;

// The argument-less halves of the factories: each needs its arguments, so each refuses like an empty list.
namespace lorderio.mpos.sdk.payment
{
    partial class PaymentProviderFactory
    {
        public PaymentProvider Create() => Create(new object[0]);
    }
}

namespace lorderio.mpos.sdk.ped
{
    partial class PedFactory
    {
        public Ped Create() => Create(new object[0]);
    }
}

namespace lorderio.mpos.sdk.services.communication.host
{
    partial class HttpProviderFactory
    {
        public HostCommunicationProvider Create() => Create(new object[0]);
    }
}

/*
 * Read-only holder for a discovered terminal: its name, its type number, the communication
 * provider used to reach it and the payment listener. The fields are set once through create and
 * only read afterwards. AbstractLORDERIOPaymentProvider takes the communication provider from it
 * and sends its type along with the payment.
 */
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.services.communication.ped;

namespace lorderio.mpos.sdk.ped
{
    class PedImpl : Ped
    {
        private string name;
        private int type;
        private PedCommunicationProvider pedCommProvider;
        private framework.payments.PaymentListener paymentListener;

        private PedImpl(int type, string name, PedCommunicationProvider pedCommProvider, framework.payments.PaymentListener paymentListener)
        {
            this.name = name;
            this.type = type;
            this.pedCommProvider = pedCommProvider;
            this.paymentListener = paymentListener;
        }

        public static PedImpl create(int type, string name, PedCommunicationProvider pedCommProvider, framework.payments.PaymentListener paymentListener)
        {
            PedImpl ped = new PedImpl(type, name, pedCommProvider, paymentListener);
            return ped;
        }

        public framework.payments.PaymentListener getPaymentListener()
        {
            return this.paymentListener;
        }

        public PedCommunicationProvider getCommunicationProvider()
        {
            return this.pedCommProvider;
        }

        public string getName()
        {
            return this.name;
        }

        public int getType()
        {
            return this.type;
        }
    }
}

/*
 * An internal interface that pairs a device's name and numeric type with its payment listener and
 * communication provider.
 */
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.services.communication.ped;

namespace lorderio.mpos.framework.ped {
    interface Ped {
        PaymentListener getPaymentListener();
        PedCommunicationProvider getCommunicationProvider();
        string getName();
        int getType();
    }
}

/*
 * Declares what a payment provider offers: setting credentials, running or cancelling a payment,
 * listing or deleting reversals, and supplying a custom device list. Every operation that reports
 * results takes a PaymentListener and returns void or a bare Task, so outcomes arrive only through
 * that listener's callbacks.
 */
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.services.communication.ped;
using System.Collections.Generic;
using System.Threading.Tasks;
using lorderio.mpos.framework.services.communication.ped.model;

namespace lorderio.mpos.framework.payments {
    public interface PaymentProvider {
        void setCredentials(PaymentCredentials credentials);
        Task setCredentialsAsync(PaymentCredentials credentials);
        void process(PaymentListener listener, PaymentInfo info);
        /// <summary>
        /// The two-argument overload takes no communication provider; this one and processAsync
        /// pass the PED link in explicitly.
        /// </summary>
        void process(PaymentListener listener, PaymentInfo info, PedCommunicationProvider pedCommProvider);
        Task processAsync(PaymentListener listener, PaymentInfo info, PedCommunicationProvider pedCommProvider);
        void cancel();
        Task cancelAsync();

        //Reversals
        void getReversals(PaymentListener listener);
        void deleteReversal(PaymentListener listener, string txId);

        // set custom ped list
        void setPedList(List<Device> list);
    }
}

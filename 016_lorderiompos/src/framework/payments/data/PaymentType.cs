/*
 * Transaction kinds numbered 0 to 9, followed by alias names that reuse those numbers.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum PaymentType
    {
        PT_AUTHORISATION = 0,
        PT_AUTHORISATION_WITH_CAPTURE = 1,
        PT_CAPTURE = 2,
        PT_AUTHORISATION_CANCELLATION = 3,
        PT_REFUND = 4,
        PT_RECONCILIATION = 5,
        PT_REVERSAL = 6,
        PT_STATUS_INQUIRY = 7,
        PAYMENT_REFERENCE = 8,
        PAYMENT_REFERENCE_CANCELLATION = 9,
        // The names the payment program (029) uses.
        Authorisation = PT_AUTHORISATION_WITH_CAPTURE,
        Merchant = PT_RECONCILIATION,
        /// <summary>
        /// Refund and CARD_REFUND both equal 4, so ToString may give either name.
        /// </summary>
        Refund = PT_REFUND,
        CARD_REFUND = PT_REFUND
    }
}

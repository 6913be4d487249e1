/*
 * Builds a reply from a PaymentInfo: status and error come from the caller, type from the request,
 * and for Success or Declined a FinancialResult with a new random transaction is added, taking
 * appTx, amount and description from the payload that method points at. Other statuses leave
 * financial and appTx null. Error is the only public entry and passes a non-null empty recipient
 * id with DateTime.MinValue, so every financial part it produces also gets a recipient
 * transaction.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.status;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentResult
    {
        [DataMember(IsRequired = true)]
        public PaymentStatus status { get; set; }

        [DataMember(IsRequired = true)]
        public Int32 error { get; set; }

        [DataMember(IsRequired = true)]
        public PaymentType type { get; set; }

        [DataMember(IsRequired = false)]
        public FinancialResult financial { get; set; }

        [DataMember(IsRequired = false)]
        public ReconciliationResult reconciliation { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentReferenceResult paymentReference { get; set; }

        [DataMember(IsRequired = true)]
        public Int32 reconciliationId { get; set; }

        [DataMember(IsRequired = true)]
        public PaymentTransaction appTx { get; set; }

        /// <summary>
        /// Only forwards to buildFinancial; reconciliation, paymentReference and reconciliationId
        /// are never set on this path, so they stay null or 0.
        /// </summary>
        static private PaymentResult build(PaymentInfo paymentInfo, PaymentStatus status, Int32 error, String recipientTxId, DateTime dateTime)
        {
            return buildFinancial(paymentInfo, status, error, recipientTxId, dateTime);
        }

        static private PaymentResult buildFinancial(PaymentInfo paymentInfo, PaymentStatus status, Int32 error, String recipientTxId, DateTime dateTime)
        {
            PaymentResult result = new PaymentResult();
            result.type = paymentInfo.type;
            result.status = status;
            result.error = error;

            // Only Success and Declined get a financial part; for method NONE the tx amount stays
            // 0, description and appTx stay null, and entryMode keeps its default.
            if (status == PaymentStatus.Success || status == PaymentStatus.Declined)
            {

                result.financial = new FinancialResult();
                result.financial.handwrittenSignatureRequired = false;
                result.financial.tx = new PaymentTransaction();
                // A new key of length 19 on each call, unrelated to the request's txId.
                result.financial.tx.id = RNGUniqueKey.GetKey(19u);
                result.financial.tx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now);
                result.financial.tx.details = new PaymentTransactionDetails();

                if (paymentInfo.method == PaymentMethod.CARD)
                {
                    // appTx is the same object as the request's card.appTx, not a copy, so a later
                    // change to one shows in the other.
                    result.appTx = paymentInfo.card.appTx;
                    result.financial.tx.details.amount = paymentInfo.card.appTx.details.amount;
                    result.financial.tx.details.description = paymentInfo.card.appTx.details.description;

                    // Entry mode comes from the amount in whole cents, truncated by the int cast:
                    // a multiple of 3 gives magstripe, otherwise even gives chip contact,
                    // otherwise contactless. E.g. 7.5 gives 750, a multiple of 3, so
                    // CARD_MAGSTRIPE; 12.5 gives 1250, remainder 2 and even, so CARD_CHIP_CONTACT;
                    // 0.25 gives 25, so CARD_CHIP_CONTACTLESS; 0 counts as a multiple of 3.
                    int amountCents = (int)(paymentInfo.card.appTx.details.amount * 100);
                    if (amountCents % 3 == 0)
                    {
                        result.financial.entryMode = PaymentEntryMode.CARD_MAGSTRIPE;
                    }
                    else if (amountCents % 2 == 0)
                    {
                        result.financial.entryMode = PaymentEntryMode.CARD_CHIP_CONTACT;
                    }
                    else
                    {
                        result.financial.entryMode = PaymentEntryMode.CARD_CHIP_CONTACTLESS;
                    }
                }
                else if (paymentInfo.method == PaymentMethod.MBWAY)
                {
                    result.appTx = paymentInfo.mbway.appTx;
                    result.financial.entryMode = PaymentEntryMode.MBWAY;
                    result.financial.tx.details.amount = paymentInfo.mbway.appTx.details.amount;
                    result.financial.tx.details.description = paymentInfo.mbway.appTx.details.description;
                }
                else if (paymentInfo.method == PaymentMethod.QRCODE)
                {
                    result.appTx = paymentInfo.qrCode.appTx;
                    result.financial.entryMode = PaymentEntryMode.QRCODE;
                    result.financial.tx.details.amount = paymentInfo.qrCode.appTx.details.amount;
                    result.financial.tx.details.description = paymentInfo.qrCode.appTx.details.description;
                }

                // Error passes "", which is not null, so this block runs for every Success or
                // Declined reply built through it; the recipient copy repeats the amount and
                // description of tx.
                if (recipientTxId != null)
                {
                    result.financial.recipientTx = new PaymentTransaction();
                    result.financial.recipientTx.id = recipientTxId;
                    result.financial.recipientTx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(dateTime);
                    result.financial.recipientTx.details = new PaymentTransactionDetails();
                    result.financial.recipientTx.details.amount = result.financial.tx.details.amount;
                    result.financial.recipientTx.details.description = result.financial.tx.details.description;
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the given status through unchanged, so Error(info, PaymentStatus.Success) builds
        /// a full financial reply; error is always 0.
        /// </summary>
        static public PaymentResult Error(PaymentInfo paymentInfo, PaymentStatus status)
        {
            return PaymentResult.build(paymentInfo, status: status, error: 0, recipientTxId: "", dateTime: DateTime.MinValue);
        }
    }
}

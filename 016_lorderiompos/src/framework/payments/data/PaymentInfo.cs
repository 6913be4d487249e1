/*
 * Builds the request bodies for payment operations: public build methods choose a PaymentType and
 * delegate to private create methods, each of which fills at most one payload member (card, mbway,
 * qrCode, paymentReference, capture, statusInquiry or reconciliation) and leaves the rest null.
 * Each instance gets a new random txId from RNGUniqueKey.GetKey, with length 18 for MB WAY and 19
 * otherwise, and current-time stamps come from DateTime.Now through DateTimeHelper. The linked
 * builders for refunds, captures and cancellations return null when no original transaction id is
 * given, so callers must check the result.
 */
using System;
using System.Runtime.Serialization;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class PaymentInfo
    {
        /// <summary>
        /// Key lengths for RNGUniqueKey.GetKey, cast to uint at each use; QR code, payment
        /// reference, capture, status inquiry and reconciliation requests all reuse the card
        /// length.
        /// </summary>
        private enum CONSTANTS
        {
            TXREF_CARD_LENGTH = 19,
            TXREF_MBWAY_LENGTH = 18
        }

        /// <summary>
        /// Random per-request id generated here, separate from the caller's appTxId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string txId { get; set; }

        [DataMember(IsRequired = true)]
        public PaymentType type { get; set; }

        /// <summary>
        /// NONE for payment reference, capture, cancellation, status inquiry and reconciliation
        /// requests, which have no card, MB WAY or QR code payload.
        /// </summary>
        [DataMember(IsRequired = false)]
        public PaymentMethod method { get; set; }

        /// <summary>
        /// At most one of the payload members below is set per instance; it follows method, or type
        /// when method is NONE.
        /// </summary>
        [DataMember(IsRequired = false)]
        public CardInfo card { get; set; }

        [DataMember(IsRequired = false)]
        public MBWAYInfo mbway { get; set; }

        [DataMember(IsRequired = false)]
        public QRCodeInfo qrCode { get; set; }

        [DataMember(IsRequired = false)]
        public ReconciliationInfo reconciliation { get; set; }

        [DataMember(IsRequired = false)]
        public StatusInquiryInfo statusInquiry { get; set; }

        [DataMember(IsRequired = false)]
        public PaymentReferenceInfo paymentReference { get; set; }

        [DataMember(IsRequired = false)]
        public CaptureInfo capture { get; set; }

        /// <summary>
        /// Private so instances come from the build methods; deserialization does not call it.
        /// </summary>
        private PaymentInfo() { }

        /// <summary>
        /// Fills the card payload with the caller's appTxId, the current time, the amount and the
        /// description; oriTx stays null.
        /// </summary>
        static private PaymentInfo createCardInfo(PaymentType type, string appTxId, Double amount, String description)
        {
            PaymentInfo result = new PaymentInfo();
            result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH);
            result.type = type;
            result.method = PaymentMethod.CARD;
            result.card = new CardInfo();
            result.card.appTx = new PaymentTransaction();
            result.card.appTx.id = appTxId;
            // Local DateTime.Now is turned by DateTimeHelper into the string form the contract
            // stores for dates.
            result.card.appTx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now);
            result.card.appTx.details = new PaymentTransactionDetails();
            result.card.appTx.details.amount = amount;
            result.card.appTx.details.description = description;

            return result;
        }

        /// <summary>
        /// Same steps as createCardInfo, but with the shorter MB WAY key and a Token built from
        /// alias and aliasType.
        /// </summary>
        static private PaymentInfo createMBWAYInfo(PaymentType type, string appTxId, Double amount, String description, String alias, TokenType aliasType)
        {
            PaymentInfo result = new PaymentInfo();
            result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_MBWAY_LENGTH);
            result.type = type;
            result.method = PaymentMethod.MBWAY;
            result.mbway = new MBWAYInfo();
            result.mbway.appTx = new PaymentTransaction();
            result.mbway.appTx.id = appTxId;
            result.mbway.appTx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now);
            result.mbway.appTx.details = new PaymentTransactionDetails();
            result.mbway.appTx.details.amount = amount;
            result.mbway.appTx.details.description = description;
            result.mbway.token = new Token();
            result.mbway.token.id = alias;
            result.mbway.token.type = aliasType;

            return result;
        }

        /// <summary>
        /// Like createCardInfo with method QRCODE; the txId still uses the card length.
        /// </summary>
        static private PaymentInfo createQRCodeInfo(PaymentType type, string appTxId, Double amount, String description)
        {
            PaymentInfo result = new PaymentInfo();
            result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH);
            result.type = type;
            result.method = PaymentMethod.QRCODE;
            result.qrCode = new QRCodeInfo();
            result.qrCode.appTx = new PaymentTransaction();
            result.qrCode.appTx.id = appTxId;
            result.qrCode.appTx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now);
            result.qrCode.appTx.details = new PaymentTransactionDetails();
            result.qrCode.appTx.details.amount = amount;
            result.qrCode.appTx.details.description = description;

            return result;
        }

        /// <summary>
        /// Stores the amount range, validity window and entity alongside the usual appTx; method is
        /// NONE because a reference has no card, MB WAY or QR code payload.
        /// </summary>
        static private PaymentInfo createPaymentReferenceInfo(PaymentType type, string appTxId, double minimumAmount, double maximumAmount, string description, System.DateTime initialDatetime, System.DateTime limitDatetime, String paymentEntity)
        {
            PaymentInfo result = new PaymentInfo();
            result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH);
            result.type = type;
            result.method = PaymentMethod.NONE;
            result.paymentReference = new PaymentReferenceInfo();
            result.paymentReference.appTx = new PaymentTransaction();
            result.paymentReference.appTx.id = appTxId;
            result.paymentReference.appTx.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now);
            result.paymentReference.appTx.details = new PaymentTransactionDetails();
            // The transaction amount is the top of the range, e.g. a range from 5.00 to 20.00
            // sends 20.00 as appTx amount.
            result.paymentReference.appTx.details.amount = maximumAmount;
            result.paymentReference.appTx.details.description = description;
            result.paymentReference.minimumAmount = minimumAmount;
            result.paymentReference.maximumAmount = maximumAmount;
            // Both window dates go through the same helper as the current time, so every date
            // member shares one string format.
            result.paymentReference.initialDateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(initialDatetime);
            result.paymentReference.limitDateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(limitDatetime);
            result.paymentReference.paymentEntity = paymentEntity;

            return result;
        }

        /// <summary>
        /// Builds a request tied to an earlier transaction for card, MB WAY or QR code: a new appTx
        /// stamped now and a PaymentTransactionLinked holding the original id, its date, the
        /// recipient id and the original type. Another method value matches no case and leaves
        /// every payload null.
        /// </summary>
        static private PaymentInfo createLinked(PaymentType type, PaymentMethod method, string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            // With no original id there is nothing to link, so null is returned and the public
            // builders pass it on; e.g. buildCardRefundInfo with oriTxId "" returns null.
            if (String.IsNullOrEmpty(oriTxId))
            {
                return null;
            }

            PaymentInfo result = new PaymentInfo();

            // MB WAY requests use the shorter key length, all others the card length.
            if (method == PaymentMethod.MBWAY)
            {
                result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_MBWAY_LENGTH);
            }
            else
            {
                result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH);
            }

            result.type = type;
            result.method = method;
            // Both objects are built once and then assigned into whichever payload the switch
            // picks.
            var actualTx = new PaymentTransaction()
            {
                id = appTxId,
                dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now),
                details = new PaymentTransactionDetails()
                {
                    amount = amount,
                    description = description
                }
            };
            var linkedOriTx = new PaymentTransactionLinked()
            {
                id = oriTxId,
                dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(oriTxDatetime),
                recepientId = resultTxId,
                type = originalType
            };

            switch (method)
            {
                case PaymentMethod.CARD:
                    result.card = new CardInfo();
                    result.card.appTx = actualTx;
                    result.card.oriTx = linkedOriTx;
                    break;
                case PaymentMethod.MBWAY:
                    result.mbway = new MBWAYInfo();
                    result.mbway.appTx = actualTx;
                    result.mbway.oriTx = linkedOriTx;
                    break;
                case PaymentMethod.QRCODE:
                    result.qrCode = new QRCodeInfo();
                    result.qrCode.appTx = actualTx;
                    result.qrCode.oriTx = linkedOriTx;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds the alias token on top of the base createLinked when the method is MB WAY; for
        /// other methods alias and aliasType are ignored. The null check keeps a missing oriTxId
        /// from causing a NullReferenceException on result.mbway.
        /// </summary>
        static private PaymentInfo createLinked(PaymentType type, PaymentMethod method, string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType, String alias, TokenType aliasType)
        {
            PaymentInfo result = createLinked(type, method, appTxId, amount, description, oriTxId, oriTxDatetime, resultTxId, originalType);

            if (result != null && method == PaymentMethod.MBWAY)
            {
                result.mbway.token = new Token();
                result.mbway.token.id = alias;
                result.mbway.token.type = aliasType;
            }

            return result;
        }

        /// <summary>
        /// Variant without a payment method: method is NONE and the payload is picked by type,
        /// capture for PT_CAPTURE and paymentReference for PAYMENT_REFERENCE_CANCELLATION. Like the
        /// other overload it returns null when oriTxId is null or empty.
        /// </summary>
        static private PaymentInfo createLinked(PaymentType type, string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            if (String.IsNullOrEmpty(oriTxId))
            {
                return null;
            }

            PaymentInfo result = new PaymentInfo();

            result.txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH);
            result.type = type;
            result.method = PaymentMethod.NONE;
            var actualTx = new PaymentTransaction()
            {
                id = appTxId,
                dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now),
                details = new PaymentTransactionDetails()
                {
                    amount = amount,
                    description = description
                }
            };
            var linkedOriTx = new PaymentTransactionLinked()
            {
                id = oriTxId,
                dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(oriTxDatetime),
                recepientId = resultTxId,
                type = originalType
            };

            switch (type)
            {
                case PaymentType.PT_CAPTURE:
                    result.capture = new CaptureInfo();
                    result.capture.appTx = actualTx;
                    result.capture.oriTx = linkedOriTx;
                    break;
                case PaymentType.PAYMENT_REFERENCE_CANCELLATION:
                    // Only appTx and oriTx are set here; the amount range, window dates and entity
                    // keep their defaults of 0 and null.
                    result.paymentReference = new PaymentReferenceInfo();
                    result.paymentReference.appTx = actualTx;
                    result.paymentReference.oriTx = linkedOriTx;
                    break;
            }

            return result;
        }


        /// <summary>
        /// Has no appTx or amount: statusInquiry carries only the original id and its date, and
        /// recepientId is left unset.
        /// </summary>
        static private PaymentInfo createTransactionStatusInquiry(string oriTxId, DateTime oriTxDatetime)
        {
            var result = new PaymentInfo()
            {
                txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH),
                type = PaymentType.PT_STATUS_INQUIRY,

                method = PaymentMethod.NONE
            };

            var statusInquiry = new StatusInquiryInfo();
            statusInquiry.id = oriTxId;
            statusInquiry.dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(oriTxDatetime);

            result.statusInquiry = statusInquiry;

            return result;
        }


        /// <summary>
        /// The reconciliation block takes the caller's id and the current time; merchantAccount is
        /// expected non-null, which buildReconciliationInfo ensures.
        /// </summary>
        static private PaymentInfo createReconciliationInfo(string appTxId, MerchantAccount merchantAccount)
        {
            var result = new PaymentInfo()
            {
                txId = RNGUniqueKey.GetKey((uint)PaymentInfo.CONSTANTS.TXREF_CARD_LENGTH),
                type = PaymentType.PT_RECONCILIATION,
                method = PaymentMethod.NONE,
                reconciliation = new ReconciliationInfo()
                {
                    id = appTxId,
                    dateTime = DateTimeHelper.getJsonDateTimeWithUTCOffset(DateTime.Now),
                    merchantAccount = merchantAccount
                }
            };

            return result;
        }

        /// <summary>
        /// Purchase maps to PT_AUTHORISATION_WITH_CAPTURE; the authorisation builder below differs
        /// only by PT_AUTHORISATION.
        /// </summary>
        public static PaymentInfo buildCardPurchaseInfo(string appTxId, Double amount, String description)
        {
            return createCardInfo(type: PaymentType.PT_AUTHORISATION_WITH_CAPTURE, appTxId: appTxId, amount: amount, description: description);
        }

        public static PaymentInfo buildCardAuthorisationInfo(string appTxId, Double amount, String description)
        {
            return createCardInfo(type: PaymentType.PT_AUTHORISATION, appTxId: appTxId, amount: amount, description: description);
        }

        /// <summary>
        /// Returns null when oriTxId is null or empty; resultTxId becomes oriTx.recepientId and
        /// originalType becomes oriTx.type.
        /// </summary>
        public static PaymentInfo buildCardRefundInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_REFUND, method: PaymentMethod.CARD, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// Uses the method-less createLinked, so the request has method NONE and a capture payload,
        /// or is null when oriTxId is empty.
        /// </summary>
        public static PaymentInfo buildCaptureInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_CAPTURE, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// Method-less createLinked with type PT_AUTHORISATION_CANCELLATION; null when oriTxId is
        /// null or empty.
        /// </summary>
        public static PaymentInfo buildAuthorizationCancelationInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_AUTHORISATION_CANCELLATION, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// MB WAY purchase and authorisation differ only in type, and both attach the alias token.
        /// </summary>
        public static PaymentInfo buildMBWAYPurchaseInfo(string appTxId, Double amount, String description, String alias, TokenType aliasType)
        {
            return createMBWAYInfo(type: PaymentType.PT_AUTHORISATION_WITH_CAPTURE, appTxId: appTxId, amount: amount, description: description, alias: alias, aliasType: aliasType);
        }

        public static PaymentInfo buildMBWAYAuthorisationInfo(string appTxId, Double amount, String description, String alias, TokenType aliasType)
        {
            return createMBWAYInfo(type: PaymentType.PT_AUTHORISATION, appTxId: appTxId, amount: amount, description: description, alias: alias, aliasType: aliasType);
        }

        /// <summary>
        /// Goes through the alias overload, so the refund carries the token as well as the link to
        /// the original.
        /// </summary>
        public static PaymentInfo buildMBWAYRefundInfo(string appTxId, Double amount, String description, String alias, TokenType aliasType, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_REFUND, method: PaymentMethod.MBWAY, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType, alias: alias, aliasType: aliasType);
        }

        /// <summary>
        /// Cancellation is sent as PT_REVERSAL through the overload that takes no alias.
        /// </summary>
        public static PaymentInfo buildMBWAYCancellationInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_REVERSAL, method: PaymentMethod.MBWAY, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// QR code purchase and authorisation mirror the card pair, with method QRCODE.
        /// </summary>
        public static PaymentInfo buildQRCodePurchaseInfo(string appTxId, Double amount, String description)
        {
            return createQRCodeInfo(type: PaymentType.PT_AUTHORISATION_WITH_CAPTURE, appTxId: appTxId, amount: amount, description: description);
        }

        public static PaymentInfo buildQRCodeAuthorisationInfo(string appTxId, Double amount, String description)
        {
            return createQRCodeInfo(type: PaymentType.PT_AUTHORISATION, appTxId: appTxId, amount: amount, description: description);
        }

        /// <summary>
        /// Positional call into createPaymentReferenceInfo with type PAYMENT_REFERENCE.
        /// </summary>
        public static PaymentInfo buildPaymentReferenceInfo(string appTxId, double minimumAmount, double maximumAmount, string description, System.DateTime initialDatetime, System.DateTime limitDatetime, String paymentEntity)
        {
            return createPaymentReferenceInfo(PaymentType.PAYMENT_REFERENCE, appTxId, minimumAmount, maximumAmount, description, initialDatetime, limitDatetime, paymentEntity);
        }

        /// <summary>
        /// Cancels a reference through the method-less createLinked, so paymentReference holds only
        /// appTx and oriTx; null when oriTxId is empty.
        /// </summary>
        public static PaymentInfo buildPaymentReferenceCancellationInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PAYMENT_REFERENCE_CANCELLATION, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// Same as the card refund, but the link goes into the qrCode payload.
        /// </summary>
        public static PaymentInfo buildQRCodeRefundInfo(string appTxId, Double amount, String description, string oriTxId, DateTime oriTxDatetime, String resultTxId, PaymentType originalType)
        {
            return createLinked(type: PaymentType.PT_REFUND, method: PaymentMethod.QRCODE, appTxId: appTxId, amount: amount, description: description, oriTxId: oriTxId, oriTxDatetime: oriTxDatetime, resultTxId: resultTxId, originalType: originalType);
        }

        /// <summary>
        /// A null account is replaced by buildNone, so the required merchantAccount member is
        /// always present in reconciliation requests.
        /// </summary>
        public static PaymentInfo buildReconciliationInfo(String appTxId, MerchantAccount account)
        {
            if (account == null)
            {
                account = MerchantAccount.buildNone();
            }

            return createReconciliationInfo(appTxId, account);
        }

        /// <summary>
        /// A thin wrapper; unlike the linked builders it does not check oriTxId, so an empty id is
        /// sent as it is.
        /// </summary>
        public static PaymentInfo buildTransactionStatusInquiry(string oriTxId, DateTime oriTxDatetime)
        {
            return createTransactionStatusInquiry(oriTxId, oriTxDatetime);
        }
    }
}

/*
 * Payment means; NONE is 0, so an unset field reads as NONE.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum PaymentMethod
    {
        NONE = 0,
        CARD = 1,
        MBWAY = 2,
        QRCODE = 3,
        CARD_NOT_PRESENT = 4,
        PAYMENT_REFERENCE = 5
    }
}

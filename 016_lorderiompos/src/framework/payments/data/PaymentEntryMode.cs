/*
 * How payment details were captured; NONE is 0 and so the default value.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum PaymentEntryMode
    {
        NONE = 0,
        MBWAY = 1,
        CARD_MAGSTRIPE = 2,
        CARD_CHIP_CONTACT = 3,
        CARD_CHIP_CONTACTLESS = 4,
        QRCODE = 5
    }
}

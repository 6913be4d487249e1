/*
 * Account number formats, where NONE is 0 and so the default value.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum AccountNumberType
    {
        NONE = 0,
        BBAN = 1,
        IBAN = 2,
    }
}

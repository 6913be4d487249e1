/*
 * Two token kinds: Email is 0 and MobilePhone is 1.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum TokenType
    {
        Email = 0,
        MobilePhone = 1,
}
}

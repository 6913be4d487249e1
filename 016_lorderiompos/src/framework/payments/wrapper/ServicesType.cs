/*
 * Request kinds 0 and 1, whose values CallbackTypes reuses for its request members.
 */
namespace lorderio.mpos.framework.payments.wrapper
{
    public enum ServicesType
    {
        RequestReversals,
        RequestDeleteReversal
    }
}

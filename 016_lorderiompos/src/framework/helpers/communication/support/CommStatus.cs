/*
 * An internal set of three communication outcomes, numbered 0 to 2 in the order declared.
 */
namespace lorderio.mpos.framework.helpers.communication.support
{
    enum CommStatus
    {
        Success,
        Forbidden,
        Error
    }
}

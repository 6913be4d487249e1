/*
 * Provider run modes; only MOCK is numbered explicitly, so TEST is 1 and LIVE is 2.
 */
namespace lorderio.mpos.framework.payments.options
{
    public enum ProviderMode
    {
        MOCK = 0,
        TEST,
        LIVE
    }
}

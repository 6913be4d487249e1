namespace lorderio.mpos.framework.payments.wrapper
{
    /// <summary>
    /// Response and check kinds that pair with the request kinds in ServicesType.
    /// </summary>
    public enum CallbackTypes
    {
        ResponseReversals,
        ResponseDeleteReversal,
        CheckConnectivity
    }
}

namespace lorderio.mpos.framework.payments.wrapper
{
    /// <summary>
    /// Response and check kinds that pair with the request kinds in ServicesType.
    /// </summary>
    public enum CallbackTypes
    {
        ResponseReversals,
        ResponseDeleteReversal,
        CheckConnectivity,
        // The requests the SDK sends the engine (ServicesType's values).
        RequestReversals = ServicesType.RequestReversals,
        RequestDeleteReversal = ServicesType.RequestDeleteReversal
    }
}

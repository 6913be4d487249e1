namespace lorderio.mpos.framework.status
{
    /// <summary>
    /// Implicit numbering puts Success at 4, not 0, so zero means ConfigurationError.
    /// </summary>
    public enum PaymentStatus
    {
        ConfigurationError = 0,
        InterfaceError,
        UnknownDevice,
        DeviceError,
        Success,
        Declined,
        CommError,
        UserCancelled,
        UserTimeout,
        MissingCredentials,
        PedUpdating
    }
}

/*
 * Payment outcomes are numbered 0 to 10 implicitly, so Success is 4. They are followed by aliases
 * that reuse those numbers and by four further states set explicitly to 11 through 14.
 */
namespace lorderio.mpos.framework.status
{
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
        PedUpdating,
        // The names the payment program (029) uses, and the states it shows beside them.
        ErrorInterface = InterfaceError,
        Device = DeviceError,
        Refused = Declined,
        Communication = CommError,
        UserCancel = UserCancelled,
        Timeout = UserTimeout,
        Credentials = MissingCredentials,
        DeviceChange = PedUpdating,
        /// <summary>
        /// The explicit numbering starts right after PedUpdating (10), so these states share no
        /// value with any earlier member.
        /// </summary>
        InvalidDevice = 11,
        Off = 12,
        Casting = 13,
        Success_PedChanged = 14
    }
}

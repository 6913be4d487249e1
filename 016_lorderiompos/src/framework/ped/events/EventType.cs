/*
 * Event codes the SDK passes to EventHandler, declared uint to match its cast. Each is a single
 * bit, yet EventHandler compares them with exact equality rather than as flags.
 */
namespace lorderio.mpos.framework.ped.events
{
    internal sealed class EventType
    {
        public const uint DEVICE_STATUS = 0x00000001;
        public const uint CARD_STATUS = 0x00000002;
        public const uint BATTERY_STATUS = 0x00000004;
        public const uint KEY_STATUS = 0x00000008;
        public const uint INFO_STATUS = 0x00000010;
        public const uint QRCODE_INFO = 0x00000020;
        public const uint AUTHORISATION_PROCESSING = 0x00000040;
        public const uint QRCODE_READ_BY_USER = 0x00000080;
        public const uint COMPLETION = 0x00001000;
    }
}

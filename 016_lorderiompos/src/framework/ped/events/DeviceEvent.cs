/*
 * EventHandler parses this on DEVICE_STATUS, and it carries one integer status. The private
 * StatusType enum uses one bit per value, from 0x1 to 0x200, but outside code sees only the raw
 * integer.
 */
namespace lorderio.mpos.framework.ped.events
{
    public class DeviceEvent
    {
        private enum StatusType : int
        {
            POWER_ON            = 0x00000001,
            PIN_ENTRY_EVENT     = 0x00000002,
            EMV_APP_SELECTION   = 0x00000004,
            POWER_OFF           = 0x00000008,
            REBOOTING           = 0x00000010,
            RESTARTING          = 0x00000020,
            SEE_PHONE           = 0x00000040,
            SUCCESS_BEEP        = 0x00000080,
            ERROR_BEEP          = 0x00000100,
            ERROR_PROTO         = 0x00000200
        }
        
        public int status { get; set; }

   }
}

/*
 * EventHandler parses this from SDK JSON on BATTERY_STATUS. It holds a state from four enum
 * values, 0 to 3, and an integer level.
 */
namespace lorderio.mpos.framework.ped.events
{
    public class BatteryEvent
    {
        public enum BatteryState : int
        {
            ON_BATTERY          = 0,
            CHARGING            = 1,
            CHARGED             = 2,
            BATTERY_LOW         = 3
        }

        public BatteryState state { get; set; }
        public int          level { get; set; }
    }
}

/*
 * Parsed on INFO_STATUS, its type is one of four InfoType values numbered 0 to 3.
 */
namespace lorderio.mpos.framework.ped.events
{
    public class InfoEvent
    {
        public enum InfoType : int
        {
            WAIT_CARD_INSERTED = 0,
            WAIT_CARD_REMOVED = 1,
            WAIT_ACTIVATE_CONTACTLESS = 2,
            PED_UPDATING = 3
        }
        public InfoType type { get; set; }

    }
}

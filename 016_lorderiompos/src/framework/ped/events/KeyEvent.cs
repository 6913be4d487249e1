/*
 * Parsed on KEY_STATUS, it carries a single integer key.
 */
namespace lorderio.mpos.framework.ped.events
{
    public class KeyEvent
    {
        public int key { get; set; }
    }
}

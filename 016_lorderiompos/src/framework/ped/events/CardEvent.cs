/*
 * EventHandler parses this from SDK JSON on CARD_STATUS. It holds three bools, present, chip and
 * magStripe, each kept in a private backing field behind a plain property.
 */
namespace lorderio.mpos.framework.ped.events
{
    public class CardEvent
    {
        bool _present;
        bool _chip;
        bool _magStripe;

        public bool present
        {
            get { return this._present; }
            set { this._present = value; }
        }
        public bool chip
        {
            get { return this._chip; }
            set { this._chip = value; }
        }
        public bool magStripe
        {
            get { return this._magStripe; }
            set { this._magStripe = value; }
        }
    }
}

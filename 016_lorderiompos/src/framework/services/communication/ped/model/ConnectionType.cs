/*
 * Link kinds; TYPE_BT is another name for BLUETOOTH and shares its value 0.
 */
namespace lorderio.mpos.framework.services.communication.ped.model
{
    public enum ConnectionType
    {
        BLUETOOTH = 0,
        WIFI = 1,
        TYPE_BT = BLUETOOTH
    }
}

/*
 * Connection progress, from NotConnected (0) through Connecting to Connected (2).
 */
namespace lorderio.mpos.framework.status
{
    public enum ConnectionStatus
    {
        NotConnected = 0,
        Connecting = 1,
        Connected = 2,
    }
}

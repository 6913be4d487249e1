/*
 * Process-wide connection settings held in static fields; Comport, Baudrate and MACAddress start
 * empty and Ipaddress starts null.
 */
namespace SolteNor.Objects
{
    internal static class ConnectionDetails
    {
        internal static string Ipaddress;
        internal static string Comport = "";
        internal static string Baudrate = "";
        internal static string MACAddress = "";
    }
}

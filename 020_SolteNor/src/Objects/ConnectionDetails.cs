/*
 * Holds process-wide static connection settings: the three strings start empty and the IP address
 * starts null.
 */
using System.Net;

namespace SolteNor.Objects
{
    static class ConnectionDetails
    {
        internal static IPAddress Ipaddress;
        internal static string Comport = "";
        internal static string Baudrate = "";
        internal static string MACAddress = "";
    }
}

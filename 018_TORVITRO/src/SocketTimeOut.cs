using System.Net;
using System.Net.Sockets;

namespace TORVITRO
{
    /// <summary>
    /// A TCP connection that gives up after a timeout.
    /// </summary>
    static class SocketTimeOut
    {
        /// <summary>
        /// Returns the connected socket; throws a SocketException when the host refuses or the time runs out.
        /// </summary>
        public static Socket Connect(IPEndPoint endPoint, int timeoutMs)
        {
            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.Blocking = false;
            try
            {
                socket.Connect(endPoint);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
            {
                // Writable once connected; in error once refused.
                if (!socket.Poll(timeoutMs * 1000, SelectMode.SelectWrite) || socket.Poll(0, SelectMode.SelectError))
                {
                    socket.Close();
                    throw new SocketException((int)SocketError.TimedOut);
                }
            }
            socket.Blocking = true;
            return socket;
        }
    }
}

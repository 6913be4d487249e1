using System;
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
            IAsyncResult connecting = socket.BeginConnect(endPoint, null, null);
            if (!connecting.AsyncWaitHandle.WaitOne(timeoutMs))
            {
                socket.Close();
                throw new SocketException((int)SocketError.TimedOut);
            }
            socket.EndConnect(connecting);
            return socket;
        }
    }
}

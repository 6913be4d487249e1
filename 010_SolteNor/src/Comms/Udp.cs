/*
 * Finds devices on the local network by UDP broadcast and hands each reply to MessageParser.
 * FindDevices starts a BackgroundWorker that binds UDP port 10005 on all local addresses, then
 * broadcasts a fixed command from every active IPv4 address. The worker loop receives datagrams
 * and passes each one as an ASCII string through ReportProgress, so parsing runs in the
 * ProgressChanged handler, not in the receive loop. Disconnect detaches both handlers and requests
 * cancellation, which the loop checks between datagrams.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using SolteNor.Helpers;
using SolteNor.Objects;

namespace SolteNor.Comms
{
    internal class Udp
    {
        //===========================================
        //VARIABLE DECLARATION START

        //----------------------------
        //CONSTANTS

        private const int UDP_BROADCAST_PORT = 10005;

        //----------------------------
        //COMMANDS

        private const string FIND_CASHDRAWERS_CMD = "AFMSMTILL:T:M:;:1:AFMEND";

        //----------------------------
        //OBJECTS

        private readonly BackgroundWorker udp_listener = new BackgroundWorker();

        //VARIABLE DECLARATION END
        //===========================================

        // FIND CASH DRAWERS
        //------------------
        internal void FindDevices()
        {
            Logging.Write("UDP.FindDevices()");

            try
            {
                // This must be set before Disconnect calls CancelAsync, or CancelAsync throws
                // InvalidOperationException.
                udp_listener.WorkerSupportsCancellation = true;

                // ReportProgress throws unless this is set, and the receive loop uses it to pass
                // on every reply.
                udp_listener.WorkerReportsProgress = true;

                udp_listener.DoWork += new DoWorkEventHandler(UdpListener_DoWork);

                udp_listener.ProgressChanged += new ProgressChangedEventHandler(UdpListener_Progress);

                // The listener is started before sending, so it is running while devices answer.
                udp_listener.RunWorkerAsync();

                // This call blocks for about three seconds after sending, because of the sleep at
                // the end of UdpSendMessage.
                UdpSendMessage(FIND_CASHDRAWERS_CMD);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

        }//FindDevices()

        // UDP LISTENTS FOR DEVICE MESSAGES
        //---------------------------------
        private void UdpListener_DoWork(object sender, DoWorkEventArgs e)
        {
            Logging.Write("UdpListener_DoWork()");

            try
            {
                UdpClient udpListen = new UdpClient();

                // Together with ReuseAddress, this lets another socket on this host bind port
                // 10005 as well.
                udpListen.ExclusiveAddressUse = false;

                IPEndPoint listenOn = new IPEndPoint(IPAddress.Any, UDP_BROADCAST_PORT);

                udpListen.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                udpListen.Client.Bind(listenOn);

                // Each Receive overwrites this with the sender's address; the address is not read
                // afterwards.
                var recieve_end_point = new IPEndPoint(IPAddress.Any, 0);

                // Cancellation is checked only between datagrams, because Receive blocks until one
                // arrives.
                while (!udp_listener.CancellationPending)
                {
                    //RECEIVE MESSAGE
                    var reply = udpListen.Receive(ref recieve_end_point);

                    //? REPLY PROGRESS CHANGED PROCESSED IN SEPERATE THREAD
                    udp_listener.ReportProgress(0, System.Text.Encoding.ASCII.GetString(reply));

                    // Limits the loop to at most about ten datagrams per second.
                    System.Threading.Thread.Sleep(100);

                }//while(!udp_listener.CancellationPending)

                // Marks the worker's result as cancelled for any completion handler.
                e.Cancel = true;

                udpListen.Close();
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

        }//UdpListener_DoWork()

        private void UdpListener_Progress(object sender, ProgressChangedEventArgs e)
        {
            Logging.Write("UdpListener_Progress()");

            try
            {
                // UserState holds the ASCII text of one datagram from the receive loop.
                MessageParser.ParseDeviceMessage(e.UserState.ToString());
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

        }//UdpListener_Progress()

        // UDP SEND MESSAGE
        //-----------------
        public void UdpSendMessage(string sMessage)
        {
            Logging.Write("UdpSendMessage()");

            try
            {
                var sendbuf = Encoding.ASCII.GetBytes(sMessage);

                var interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface networkINTERFACE in interfaces)
                {
                    // Skips interfaces that are down, lack multicast support or have no IPv4
                    // configuration.
                    if (networkINTERFACE.OperationalStatus != OperationalStatus.Up || !networkINTERFACE.SupportsMulticast || networkINTERFACE.GetIPProperties().GetIPv4Properties() == null)
                    {
                        continue;
                    }

                    int index = networkINTERFACE.GetIPProperties().GetIPv4Properties().Index;

                    // Loopback is left out, so the broadcast goes out only on network adapters.
                    if (NetworkInterface.LoopbackInterfaceIndex == index)
                    {
                        continue;
                    }

                    foreach (var address in networkINTERFACE.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        // Binding to this address with port 0 makes the packet leave from that
                        // address, with a port chosen by the OS; for example, an adapter with two
                        // IPv4 addresses sends twice.
                        var u = new UdpClient(new IPEndPoint(address.Address, 0));

                        u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                        // Keeps the packet on the directly attached network instead of routing it.
                        u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

                        u.Send(sendbuf, sendbuf.Length, new IPEndPoint(IPAddress.Broadcast, UDP_BROADCAST_PORT));

                        u.Close();

                    }//foreach (var address in networkINTERFACE.GetIPProperties().UnicastAddresses)

                }//foreach (NetworkInterface networkINTERFACE in interfaces)

                // Gives devices time to answer before the caller continues, while the listener
                // keeps receiving.
                System.Threading.Thread.Sleep(3000);

            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }//UdpSendMessage()

        //Disconnect
        //-------------------------
        internal void Disconnect()
        {
            Logging.Write("UDP.Disconnect()");

            try
            {
                // Only a running worker is detached and cancelled; on an idle worker this method
                // does nothing.
                if (udp_listener.IsBusy)
                {
                    udp_listener.DoWork -= new DoWorkEventHandler(UdpListener_DoWork);

                    // Once this handler is removed, replies received before the loop ends are no
                    // longer parsed.
                    udp_listener.ProgressChanged -= new ProgressChangedEventHandler(UdpListener_Progress);

                    udp_listener.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

        }//Disconnect()

    }//class Udp

}//namespace SolteNor.Comms

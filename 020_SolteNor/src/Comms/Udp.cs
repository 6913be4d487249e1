/*
 * Finds cash drawers on the local network by UDP broadcast and relays their replies. FindDevices
 * starts a BackgroundWorker whose loop binds port 10005, receives datagrams with blocking calls
 * and hands each one, decoded as ASCII, through ReportProgress to UdpListener_Progress, which
 * raises DeviceMessageReceived. The listener is started before the find command goes out, so early
 * replies are not missed. UdpSendMessage sends a message from every usable local IPv4 address.
 * Disconnect unhooks both handlers and asks the worker to cancel; FindDevices sets
 * DeviceStatus.IsConnected to 1 and Disconnect sets it to 0.
 */
using System.ComponentModel;

namespace SolteNor.Comms
{
	internal class Udp
	{
		/// <summary>
		/// Shared by FindDevices, the receive loop and Disconnect; its CancellationPending flag is
		/// what ends the loop.
		/// </summary>
		private readonly BackgroundWorker udp_listener = new BackgroundWorker();

		// our message port
		private const Int32 UDP_BROADCAST_PORT = 10005;

		/// <summary>
		/// Framed as AFMSMTILL: ... AFMEND, the same wrapper STCdownloader puts round its queued
		/// commands.
		/// </summary>
		private const string FIND_CASHDRAWERS_CMD = "AFMSMTILL:T:M:;:1:AFMEND";  // find cashdrawers

		/// <summary>
		/// Raised once per received datagram with its ASCII text; the sender argument is a boxed 0,
		/// not this object.
		/// </summary>
		internal event EventHandler<string>? DeviceMessageReceived;

		// broadcast a message to all cashdrawers
		internal void FindDevices()
		{
			Helpers.Logging.Write("UDP.FindDevices()");

			try
			{
				udp_listener.WorkerSupportsCancellation = true;
				udp_listener.WorkerReportsProgress = true;
				udp_listener.DoWork += new DoWorkEventHandler(UdpListener_DoWork);
				udp_listener.ProgressChanged += new ProgressChangedEventHandler(UdpListener_Progress);
				// RunWorkerAsync throws InvalidOperationException while the worker is still busy;
				// the catch below logs it and the broadcast is then skipped.
				udp_listener.RunWorkerAsync();

				// UdpSendMessage sleeps three seconds after sending, so FindDevices returns only
				// after replies have had that long to arrive on the worker thread.
				UdpSendMessage(FIND_CASHDRAWERS_CMD);

				// Set once the broadcast is sent, whether or not any drawer has replied.
				DeviceStatus.IsConnected = 1;
			}
			catch (Exception ex)
			{
				Helpers.Logging.Error(ex.Message);
			}
		}

		private void UdpListener_DoWork(object? sender, DoWorkEventArgs? e)
		{
			Helpers.Logging.Write("UdpListener_DoWork()");

			try
			{
				System.Net.Sockets.UdpClient udp_rcv = new System.Net.Sockets.UdpClient();
				udp_rcv.ExclusiveAddressUse = false;

				// set up listener on specific port
				System.Net.IPEndPoint endpoint_rcv = new System.Net.IPEndPoint(System.Net.IPAddress.Any, UDP_BROADCAST_PORT);
				udp_rcv.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.IpTimeToLive, true);
				// Binding to IPAddress.Any on the fixed port receives broadcasts arriving on any
				// local interface.
				udp_rcv.Client.Bind(endpoint_rcv);

				// now the UDP broadcast listener
				System.Net.IPEndPoint bind = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
				byte[] buf;

				// Receive blocks, so a cancel request is only noticed after the next datagram
				// arrives.
				while (!udp_listener.CancellationPending)
				{
					// bind is overwritten with the sender's address and port on each receive.
					buf = udp_rcv.Receive(ref bind);
					// ProgressChanged is raised on the synchronization context captured by
					// RunWorkerAsync, so subscribers of DeviceMessageReceived run there rather
					// than on the worker thread.
					udp_listener.ReportProgress(0, System.Text.Encoding.ASCII.GetString(buf));
					System.Threading.Thread.Sleep(100);
				}
				e.Cancel = true;
				udp_rcv.Close();
			}
			catch (Exception ex)
			{
				Helpers.Logging.Error(ex.Message);
			}
		}

		// pass each message the listener receives on to subscribers
		private void UdpListener_Progress(object? sender, ProgressChangedEventArgs? e)
		{
			Helpers.Logging.Write("UdpListener_Progress()");

			try
			{
				string response = e.UserState.ToString();

				DeviceMessageReceived?.Invoke(0, response);
			}
			catch (Exception ex)
			{
				Helpers.Logging.Error(ex.Message);
			}
		}

		// utility to send a message to our cashdrawers
		public void UdpSendMessage(string sMessage)
		{
			Helpers.Logging.Write("UdpSendMessage()");

			try
			{
				byte[]? data = System.Text.Encoding.ASCII.GetBytes(sMessage);

				foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					// Only adapters that are up, multicast-capable and have IPv4 settings are
					// used; the loopback adapter is then skipped by its interface index.
					if (adapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
						adapter.SupportsMulticast == true &&
						adapter.GetIPProperties().GetIPv4Properties() != null)
					{
						int interface_index = adapter.GetIPProperties().GetIPv4Properties().Index;

						if (System.Net.NetworkInformation.NetworkInterface.LoopbackInterfaceIndex != interface_index)
						{
							foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicast_address in adapter.GetIPProperties().UnicastAddresses)
							{
								if (unicast_address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
								{
									// Binding each sender to one local IPv4 address on an
									// ephemeral port sends the broadcast out through that address;
									// a machine with two such addresses sends the message twice.
									System.Net.Sockets.UdpClient? udp_transmitter = new(new System.Net.IPEndPoint(unicast_address.Address, 0));
									udp_transmitter.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, 1);
									// DontRoute keeps the datagram on the directly attached
									// network.
									udp_transmitter.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute, 1);
									// Limited broadcast to the same port the listener is bound to.
									System.Net.IPEndPoint? endpoint_xmt = new(System.Net.IPAddress.Broadcast, UDP_BROADCAST_PORT);
									udp_transmitter.Send(data, data.Length, endpoint_xmt);
									udp_transmitter.Close();
								}
							}
						}
					}
				}
				// Every send, not only the find command, holds the caller for three seconds.
				System.Threading.Thread.Sleep(3000);
			}
			catch (Exception ex)
			{
				Helpers.Logging.Error(ex.Message);
			}
		}

		internal void Disconnect()
		{
			Helpers.Logging.Write("UDP.Disconnect()");

			try
			{
				// Delegates compare equal by target and method, so these new instances unhook the
				// ones FindDevices added; progress reports still pending after this reach no
				// handler.
				if (udp_listener.IsBusy)       // stop listening for broadcast messages
				{
					udp_listener.DoWork -= new DoWorkEventHandler(UdpListener_DoWork);
					udp_listener.ProgressChanged -= new ProgressChangedEventHandler(UdpListener_Progress);
					// CancelAsync only sets CancellationPending; the loop stops after its next
					// receive.
					udp_listener.CancelAsync();
				}
				DeviceStatus.IsConnected = 0;
			}
			catch (Exception ex)
			{
				Helpers.Logging.Error(ex.Message);
			}
		}
	}
}

/*
 * Connectivity asks ServiceManager for Bluetooth or Tcp links, and the two factories at the end
 * build them. The Bluetooth factory always yields a BluetoothProvider, which reports no connection
 * and throws on device listing, reads and writes. The Tcp factory unpacks an address, a port and a
 * device list into a TcpProvider. TcpClient holds one System.Net.Sockets.TcpClient at a time and
 * needs a successful connect before read or write.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.ped;
using lorderio.mpos.framework.services.communication.ped.exceptions;
using lorderio.mpos.framework.services.communication.ped.model;
using lorderio.mpos.sdk.services.communication.ped.providers;

namespace lorderio.mpos.sdk.services.communication.ped.providers
{
    /// <summary>
    /// The links to a PED, made by the registered factories.
    /// </summary>
    public static class Connectivity
    {
        public static object bluetooth() => ServiceManager.Create<Bluetooth>();

        /// <summary>
        /// The three values go out in the order TcpProviderFactory's Create(params) reads them back
        /// by position: address, port, device list.
        /// </summary>
        public static object tcp(string address, int port, List<Device> pedList) => ServiceManager.Create<Tcp>(address, port, pedList);

        public static bool isTcp(PedCommunicationProvider provider) => provider is Tcp;
    }

    /// <summary>
    /// Bluetooth PEDs are paired as Windows serial ports; there is no Bluetooth here.
    /// </summary>
    class BluetoothProvider : Bluetooth
    {
        public Task<IList<Device>> getDevices() => throw new BluetoothNotAvailableException();

        public void setDevice(Device device) { }

        /// <summary>
        /// Returns false instead of throwing, so a connect attempt simply fails, while the data
        /// methods throw.
        /// </summary>
        public Task<bool> connect() => Task.FromResult(false);

        public void disconnect() { }

        public bool isConnected() => false;

        public Task<int> write(byte[] data) => throw new BluetoothNotAvailableException();

        public Task<byte[]> read(uint length) => throw new BluetoothNotAvailableException();
    }

    /// <summary>
    /// The TCP link to a Wi-Fi PED.
    /// </summary>
    public class TcpClient
    {
        private System.Net.Sockets.TcpClient _client;

        public async Task<bool> connect(string host, int port)
        {
            // Closes any earlier client first, so calling connect again replaces the link instead
            // of leaving the old socket open.
            close();
            _client = new System.Net.Sockets.TcpClient();
            try
            {
                await _client.ConnectAsync(host, port);
                return true;
            }
            catch (SocketException)
            {
                // Only a SocketException, such as a refused or unreachable host, becomes false;
                // other exceptions still propagate to the caller.
                return false;
            }
        }

        public void close() => _client?.Close();

        public bool isConnected() => _client != null && _client.Connected;

        /// <summary>
        /// What one read of the link gives (empty once the PED has closed it).
        /// </summary>
        public async Task<byte[]> read()
        {
            var buffer = new byte[4096];
            // Gives at most 4096 bytes per call, so a longer message arrives over several reads; n
            // is 0 once the peer has closed the link.
            int n = await _client.GetStream().ReadAsync(buffer, 0, buffer.Length);
            var data = new byte[n];
            Array.Copy(buffer, data, n);
            return data;
        }

        public Task write(byte[] data) => _client.GetStream().WriteAsync(data, 0, data.Length);
    }
}

namespace lorderio.mpos.sdk.services.communication.ped
{
    class BluetoothProviderFactory : IClassImplProvider<Bluetooth>
    {
        public Bluetooth Create() => new BluetoothProvider();

        public Bluetooth Create(params object[] list) => new BluetoothProvider();
    }

    class TcpProviderFactory : IClassImplProvider<Tcp>
    {
        /// <summary>
        /// The provider cannot be built without address, port and device list, so the argument-less
        /// form always throws.
        /// </summary>
        public Tcp Create() => throw new ArgumentException("wrong parameters");

        /// <summary>
        /// Fewer than three items throws IndexOutOfRangeException, and an item of the wrong type
        /// throws InvalidCastException.
        /// </summary>
        public Tcp Create(params object[] list) => new TcpProvider((string)list[0], (int)list[1], (List<Device>)list[2]);
    }
}

/*
 * TCP link to a Wi-Fi payment terminal through a TcpClient instance. getDevicesAsync turns the
 * configured device list into devices with usable addresses, and setDevice points the provider at
 * one of them. connect, read, write and disconnect then work on that address and port.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using lorderio.mpos.framework.services.communication.ped;
using lorderio.mpos.framework.services.communication.ped.model;


namespace lorderio.mpos.sdk.services.communication.ped.providers
{
    public class TcpProvider: Tcp, PedCommunicationProvider
    {
        private TcpClient tcpClient;
        private string address;
        private int port;
        List<Device> pedListWifi;

        public TcpProvider(string address, int port, List<Device> pedListWifi)
        {
            this.address = address;
            this.port = port;
            this.pedListWifi = pedListWifi;
            this.tcpClient = new TcpClient();
        }

        public async Task<IList<Device>> getDevicesAsync()
        {
            IList<Device> listDevicesWifi = new List<Device>();

            // The list is iterated outside the try, so a null list throws. Failures for a single
            // device are caught inside, and that device is simply left out of the result.
            foreach (Device dev in pedListWifi)
            {
                try
                {
                    // Dns resolution.
                    string address = dev.getAddress();
                    if (address == null ||address.Length == 0)
                    {
                        // Prefers a resolved IPv4 address; otherwise takes the first address, mapping it
                        // to IPv4 only when it is an IPv4-mapped IPv6 address.
                        IPAddress[] resolved = (await Dns.GetHostEntryAsync(dev.getDeviceName())).AddressList;
                        // Example: a name resolving to one IPv6 and one IPv4 address yields the
                        // IPv4 one. An empty result makes resolved[0] throw, which drops the
                        // device.
                        IPAddress ip = Array.Find(resolved, a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? resolved[0];
                        address = (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip).ToString();
                    }

                    // Create device
                    Device aux = Device.createWifi(dev.getDeviceName(), dev.getId(), dev.getBrand(), dev.getAlias(), address, dev.getPort());

                    // Add device
                    listDevicesWifi.Add(aux);
                }
                catch (Exception ) { }
            }

            return listDevicesWifi;
        }

        public void setDevice(Device device)
        {
            // Only changes the target for the next connect; an open connection is left as it is.
            this.address = device.getAddress();
            this.port = device.getPort();
        }

        public async Task<bool> connect()
        {
            return await tcpClient.connect(this.address, this.port);
        }

        public void disconnect()
        {
            try
            {
                tcpClient.close();
            }
            catch (AggregateException ) { }
        }

        public bool isConnected()
        {
            return tcpClient.isConnected();
        }

        public async Task<byte[]> read(uint length)
        {
            // The length is ignored; the amount read is whatever tcpClient.read returns.
            return await tcpClient.read();
        }

        public async Task<int> write(byte[] data)
        {
            await tcpClient.write(data);
            // Reports the full input length once the write task completes.
            return data.Length;
        }
    }
}

/*
 * Opens a TCP link to the configured Dataminer address when the quadanor flag is on, sends
 * whatever is posted to the Dataminer queue over it, and posts each message it receives onto the
 * Device queue. Connect and Disconnect share the single static Tcp instance, and Connect must run
 * first, because Disconnect does nothing while dm_tcp is null.
 */
using System.Net.Sockets;
using SolteNor.Objects;
using SolteNor.Helpers;

namespace SolteNor.Helpers
{
    static class Dataminer
    {
        private static Tcp dm_tcp;

        internal static void Connect()
        {
            Logging.Write("Dataminer.Connect()");
            Logging.Write(" AppConfig.quadanor_enabled " + AppConfig.quadanor_enabled.ToString() +
                " AppConfig.dataminer_ip " + AppConfig.dataminer_ip +
                " AppConfig.dataminer_port " + AppConfig.dataminer_port.ToString());
            // Both the enabled flag and a non-empty address are required; otherwise no Tcp is
            // created and dm_tcp keeps its earlier value.
            if (AppConfig.quadanor_enabled && AppConfig.dataminer_ip != null && AppConfig.dataminer_ip != "")
            {
                dm_tcp = new Tcp();
                dm_tcp.ip_address = AppConfig.dataminer_ip;
                dm_tcp.port_number = AppConfig.dataminer_port;
                dm_tcp.send_queue = MessageQueues.Dataminer;
                var dm_connected = dm_tcp.Connect();
                Logging.Write("dm_connected " + dm_connected.ToString());
                // Tcp.Connect returns 1 only when the socket connected and both workers started,
                // and 0 otherwise, so the handler is attached only to a live link.
                if (dm_connected>0)
                {
                    dm_tcp.DeviceMessageReceived += SendToDevice;
                }
            }
        }

        internal static void Disconnect()
        {
            Logging.Write("Dataminer.Disconnect()");
            if (dm_tcp != null)
            {
                dm_tcp.DeviceMessageReceived -= SendToDevice;
                dm_tcp.Disconnect();
                // The Tcp writer takes from this same queue object, so purging after the
                // disconnect keeps messages still waiting from being sent over a later connection.
                MessageQueues.PurgeQueue(MessageQueues.Dataminer);
            }
        }

        private static void SendToDevice(object sender, string message)
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, message);
            Logging.Write("Dataminer.SendToDevice: " + message);
        }
    }
}

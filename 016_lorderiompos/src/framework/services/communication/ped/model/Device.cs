/*
 * Describes a payment device reachable over Bluetooth or Wi-Fi. The constructor is private and no
 * field has a setter, so instances come only from the static factories. Each factory fills just
 * the fields that fit its connection type and leaves the rest at their defaults: null strings,
 * port 0 and paired false. TcpProvider reads the Wi-Fi fields to resolve and reach a terminal.
 */
namespace lorderio.mpos.framework.services.communication.ped.model
{

    public class Device
    {
        private string name;
        private string id;
        private bool paired;
        private string brand;
        private string address;
        private string alias;
        private int port;
        private ConnectionType connectionType;

        /// <summary>
        /// Private so that every Device passes through a factory that sets connectionType.
        /// </summary>
        private Device() { }

        public static Device createBluetooth(string deviceName, string id, bool paired)
        {
            return new Device
            {
                name = deviceName,
                id = id,
                paired = paired,
                connectionType = ConnectionType.BLUETOOTH
            };
        }

        /// <summary>
        /// Leaves address null; TcpProvider.getDevicesAsync treats a null or empty address as a cue
        /// to resolve the device name through DNS.
        /// </summary>
        public static Device createWifi(string deviceName, string id, string brand, string alias, int port)
        {
            return new Device
            {
                name = deviceName,
                id = id,
                brand = brand,
                alias = alias,
                port = port,
                connectionType = ConnectionType.WIFI
            };
        }

        public static Device createWifi(string deviceName, string id, string brand, string alias, string address, int port)
        {
            return new Device
            {
                name = deviceName,
                id = id,
                brand = brand,
                alias = alias,
                address = address,
                port = port,
                connectionType = ConnectionType.WIFI
            };
        }

        public string getDeviceName()
        {
            return name;
        }

        public bool isPaired()
        {
            return paired;
        }

        public string getId()
        {
            return id;
        }

        public string getAddress()
        {
            return address;
        }

        public string getBrand()
        {
            return brand;
        }

        public string getAlias()
        {
            return alias;
        }

        public int getPort()
        {
            return port;
        }

        public ConnectionType GetConnectionType()
        {
            return connectionType;
        }
    }
}

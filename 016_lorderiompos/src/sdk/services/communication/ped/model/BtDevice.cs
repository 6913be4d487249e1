/*
 * Holder for a Bluetooth device's address, COM port number and name, built through create. The
 * properties have public setters, so the values can change after construction.
 */
namespace lorderio.mpos.sdk.services.communication.ped.model
{
    class BtDevice
    {
        public string bluetoothAddress { get; set; }
        public string comPortNumber { get; set; }
        public string bluetoothName { get; set; }

        private BtDevice(string bluetoothAddress, string comPortNumber, string bluetoothName)
        {
            this.bluetoothAddress = bluetoothAddress;
            this.comPortNumber = comPortNumber;
            this.bluetoothName = bluetoothName;
        }

        public static BtDevice create(string bluetoothAddress, string comPortNumber, string bluetoothName)
        {
            BtDevice device = new BtDevice(bluetoothAddress, comPortNumber, bluetoothName);
            return device;
        }
    }
}

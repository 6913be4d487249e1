// Stand-in for FTDI's managed driver wrapper FTD2XX_NET (not served by any registry; it drives the FTDI USB chips
// through the vendor's native library): the members the drawer library calls. It lists the FTDI devices it is told
// of with FTDI.Register (none by default), each with the serial port it appears as.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description = "";
        }

        private static readonly List<(string Description, string ComPort)> Devices = new();
        private (string Description, string ComPort)? _open;

        /// <summary>
        /// Makes a device known, as if it were plugged in.
        /// </summary>
        public static void Register(string description, string comPort)
        {
            lock (Devices) Devices.Add((description, comPort));
        }

        public FT_STATUS GetNumberOfDevices(ref uint count)
        {
            lock (Devices) count = (uint)Devices.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] list)
        {
            lock (Devices)
                for (int i = 0; i < list.Length && i < Devices.Count; i++)
                    list[i] = new FT_DEVICE_INFO_NODE { Description = Devices[i].Description };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByDescription(string description)
        {
            lock (Devices) _open = Devices.FirstOrDefault(d => d.Description == description);
            return _open?.Description == description ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS GetCOMPort(out string comPort)
        {
            comPort = _open?.ComPort ?? "";
            return _open == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            _open = null;
            return FT_STATUS.FT_OK;
        }
    }
}

/*
 * Collects a snapshot of the host: OS platform and version, the name and major version of a
 * library assembly loaded from the application folder, the machine name, a device id from
 * SecurityInfo.Value, the first IPv4 address and a geolocation string. The private constructor
 * means getDeviceInfo is the only way to build an instance. The constructor starts a location
 * watcher whose status handler can rewrite geoLocation at any later time. getDeviceInfo also reads
 * the watcher once before returning. StopWatcher disposes the watcher.
 */
using System;
using System.Device.Location;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CliTestConsole.lorderio.mpos.framework.device;
using lorderio.mpos.framework.helpers.modifiers;

namespace lorderio.mpos.framework.device
{
    public class DeviceInfo
    {
        /// <summary>
        /// Created and started in the constructor and read by both geolocation paths; after
        /// StopWatcher disposes it, it must not be read again.
        /// </summary>
        GeoCoordinateWatcher Watcher;

        private DeviceInfo()
        {
            Watcher = new GeoCoordinateWatcher();
            // Subscribed before Start so that the first status change raised by starting is not
            // missed.
            Watcher.StatusChanged += Watcher_StatusChanged;
            Watcher.Start();
        }

        /// <summary>
        /// Stops and releases the location watcher once this instance is replaced.
        /// </summary>
        public void StopWatcher()
        {
            Watcher.Dispose();
        }

        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Only the Ready status writes geoLocation; any other status keeps the last value.
            if (e.Status == GeoPositionStatus.Ready)
            {
                if (!Watcher.Position.Location.IsUnknown)
                {
                    // Latitude and longitude are joined by one space, e.g. 47.5 and 8.2 give "47.5
                    // 8.2"; Convert.ToString follows the current culture, so the decimal separator
                    // can be a comma.
                    geoLocation = Convert.ToString(Watcher.Position.Location.Latitude) + " " + Convert.ToString(Watcher.Position.Location.Longitude);
                }
                else
                {
                    geoLocation = "IsUnknown";
                }
            }
        }

        public static DeviceInfo getDeviceInfo()
        {
            DeviceInfo di = new DeviceInfo();
            di.systemFamily = Environment.OSVersion.Platform.ToString();

            // The four version parts are joined with no separator, e.g. 6.1.7601.0 gives
            // "6176010".
            string version = Environment.OSVersion.Version.Major.ToString() +
                             Environment.OSVersion.Version.Minor.ToString() +
                             Environment.OSVersion.Version.Build.ToString() +
                             Environment.OSVersion.Version.Revision.ToString();
            di.systemVersion = version;
            di.systemArchitecture = Environment.OSVersion.Platform.ToString();

            // Resolved against the application folder, so it throws if the DLL is not
            // there.
            var assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PedSDKWindows7Lib.dll"));

            Version assemblyVersion = assembly.GetName().Version;
            di.applicationName = assembly.GetName().Name;
            di.applicationVersion = assemblyVersion.Major.ToString();
            di.deviceManufacturer = "";
            di.deviceModel = Environment.MachineName;
            di.deviceId = CliTestConsole.lorderio.mpos.framework.device.SecurityInfo.Value();
            di.ipAddress = GetLocalIp();
            // Runs right after the watcher was started, so the position may still be unknown; the
            // status handler can replace this value later.
            di.getGeolocation();
            return di;
        }

        public string systemFamily
        {
            get;
            set;
        }

        public string systemVersion
        {
            get;
            set;
        }

        public string systemArchitecture
        {
            get;
            set;

        }

        public string applicationName
        {
            get;
            set;
        }

        public string applicationVersion
        {
            get;
            set;
        }

        public string deviceManufacturer
        {
            get;
            set;
        }

        public string deviceModel
        {
            get;
            set;
        }

        public string deviceId
        {
            get;
            set;
        }

        public string geoLocation
        {
            get;
            set;
        }

        public string ipAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Any exception from the watcher becomes "Unknown", so a location failure never makes
        /// getDeviceInfo fail.
        /// </summary>
        private void getGeolocation()
        {
            try
            {
                var position = Watcher.Position;
                if (!Watcher.Position.Location.IsUnknown)
                {
                    geoLocation = Convert.ToString(Watcher.Position.Location.Latitude) + " " + Convert.ToString(Watcher.Position.Location.Longitude);
                }
                else
                {
                    geoLocation = "Unknown";
                }
            }
            catch (Exception e)
            {
                geoLocation = "Unknown";
            }
        }
        /// <summary>
        /// Looks up the host's own name through DNS; returns an empty string when there is no IPv4
        /// address, and DNS exceptions are not caught here.
        /// </summary>
        private static string GetLocalIp()
        {
            string IpAddress = "";
            // The first IPv4 address of the host is used.
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    IpAddress = address.ToString();
                    break;
                }
            }

            return IpAddress;
        }
    }
}

// Stand-in for .NET Framework's System.Device (location), which Mono does not have: the members the mPOS SDK calls.
// This machine has no location sensor, so the watcher starts, reports that no data is available, and its position
// stays unknown.
using System;

namespace System.Device.Location
{
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) => Status = status;

        public GeoPositionStatus Status { get; }
    }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public double Latitude { get; } = double.NaN;

        public double Longitude { get; } = double.NaN;

        public bool IsUnknown => double.IsNaN(Latitude);
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location) => Location = location;

        public T Location { get; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public GeoPosition<GeoCoordinate> Position { get; } = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);

        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;

        public void Start()
        {
            Status = GeoPositionStatus.NoData;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(Status));
        }

        public void Dispose() { }
    }
}

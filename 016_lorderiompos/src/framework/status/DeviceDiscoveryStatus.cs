/*
 * Reasons device discovery fails, handed to onDeviceDetectionError and numbered 0 to 3.
 */
namespace lorderio.mpos.framework.status
{
    public enum DeviceDiscoveryStatus
    {
        BluetoothNotAvailable,
        BluetoothNotEnable,
        NoDeviceDetected,
        InvalidDeviceIndex
    }
}

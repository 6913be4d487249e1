/*
 * Exception raised with a fixed message when Bluetooth is unavailable.
 */
using System;

namespace lorderio.mpos.framework.services.communication.ped.exceptions
{
    public class BluetoothNotAvailableException : Exception
    {
        public BluetoothNotAvailableException() : base("Bluetooth is not available!") { }
    }
}

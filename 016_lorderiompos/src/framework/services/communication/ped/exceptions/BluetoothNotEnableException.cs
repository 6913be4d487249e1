/*
 * Exception raised with a fixed message when Bluetooth is not enabled.
 */
using System;

namespace lorderio.mpos.framework.services.communication.ped.exceptions
{
    public class BluetoothNotEnableException : Exception
    {
        public BluetoothNotEnableException() : base("Bluetooth is not enable!") { }
    }
}

/*
 * Has the same shape as Bluetooth, adding asynchronous device listing and device selection to the
 * basic PED link.
 */
using lorderio.mpos.framework.services.communication.ped.model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.communication.ped {
    interface Tcp : PedCommunicationProvider
    {
        Task<IList<Device>> getDevicesAsync();
        void setDevice(Device device);
    }
}

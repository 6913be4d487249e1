/*
 * Adds asynchronous device listing and selection of one device to the basic PED connect, read and
 * write contract.
 */
using lorderio.mpos.framework.services.communication.ped.model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.communication.ped
{
    interface Bluetooth : PedCommunicationProvider
    {
        Task<IList<Device>> getDevices();
        void setDevice(Device device);
    }
}

/*
 * A byte-level PED link that connects asynchronously, reports its state, and asynchronously writes
 * bytes or reads a requested length.
 */
using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.communication.ped {
    public interface PedCommunicationProvider {
        Task<bool> connect();
        void disconnect();
        bool isConnected();
        Task<int> write(byte[] data);
        Task<byte[]> read(uint length);
    }
}

using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.communication.nexgo
{
    /// <summary>
    /// The Nexgo terminal's link: it runs in the same process, so it is always connected.
    /// </summary>
    public interface Nexgo { }
}

namespace lorderio.mpos.sdk.services.communication.nexgo
{
    partial class NexgoProvider
    {
        public Task<bool> connect() => Task.FromResult(true);

        public void disconnect() { }

        public bool isConnected() => true;
    }

    partial class NexgoProviderFactory
    {
        public framework.services.communication.nexgo.Nexgo Create(params object[] list) => Create();
    }
}

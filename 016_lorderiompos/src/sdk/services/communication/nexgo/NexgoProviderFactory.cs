/*
 * Serves Nexgo requests by returning a new NexgoProvider on each parameterless Create call.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.nexgo;


namespace lorderio.mpos.sdk.services.communication.nexgo
{
    partial class NexgoProviderFactory : IClassImplProvider<Nexgo>
    {
        public Nexgo Create()
        {
            return new NexgoProvider();
        }
    }
}

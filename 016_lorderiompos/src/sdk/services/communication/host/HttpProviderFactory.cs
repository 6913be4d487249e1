/*
 * Picks the HTTP host provider from a boolean first argument: true gives HttpProviderLive and
 * false gives HttpProviderTest, a new instance on each call.
 */
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.sdk.services.communication.host.providers;
using System;

namespace lorderio.mpos.sdk.services.communication.host
{
    partial class HttpProviderFactory : IClassImplProvider<HostCommunicationProvider>
    {
        public HostCommunicationProvider Create(params object[] list)
        {
            if (list == null || list.Length < 1)
            {
                throw new ArgumentException("wrong parameters");
            }

            // The argument must be a boxed bool; another type throws InvalidCastException, and
            // null throws NullReferenceException.
            if ((bool)list[0])
            {
                return new HttpProviderLive();
            }

            return new HttpProviderTest();
        }
    }
}

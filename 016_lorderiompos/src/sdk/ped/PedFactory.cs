/*
 * Builds a Ped for a terminal name by matching it against known vendor keywords; the position of
 * the matching keyword becomes the type that PedImpl carries.
 */
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.ped;
using System;
using System.Collections.Generic;

namespace lorderio.mpos.sdk.ped
{
    partial class PedFactory : IClassImplProvider<Ped>
    {
        /// <summary>
        /// Order matters: index 0 MIURA, 1 VERIFONE and 2 SPIRE become the type, and the first
        /// keyword found in the name wins.
        /// </summary>
        private static List<string> knownDevices = new List<string>() { "MIURA", "VERIFONE", "SPIRE" };

        private static Ped getDevice(string name, PedCommunicationProvider pedCommProvider, framework.payments.PaymentListener paymentListener)
        {
            int i = 0;

            foreach (var dev in knownDevices)
            {
                // The test ignores case and looks for the keyword anywhere in the name. "Verifone
                // e285" upper-cases to contain VERIFONE at index 1, giving type 1. A name with no
                // keyword returns null, and a null name throws.
                if (name.ToUpper().Contains(dev))
                {
                    return PedImpl.create(i, name, pedCommProvider, paymentListener);
                }

                i++;
            }

            return null;
        }

        public Ped Create(params object[] list)
        {
            // Needs the name, the communication provider and the listener, in that order; wrong
            // types fail in the casts.
            if (list == null || list.Length < 3)
            {
                throw new ArgumentException("wrong parameters");
            }

            return getDevice((string)list[0], (PedCommunicationProvider)list[1], (framework.payments.PaymentListener)list[2]);
        }
    }
}

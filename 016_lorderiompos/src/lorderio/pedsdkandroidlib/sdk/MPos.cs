/*
 * Hands out PaymentProvider instances in mock, test or live mode. Each create method first calls
 * RegisterServices, which registers factories for Bluetooth, TCP, payment, PED and HTTP host
 * communication with ServiceManager on the first call only. The method then asks ServiceManager
 * for a PaymentProvider in the chosen ProviderMode and casts the result.
 */
using System.Security.Cryptography;
using lorderio.mpos.framework.modifiers.helpers;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.options;
using lorderio.mpos.sdk.payment;
using lorderio.mpos.sdk.ped;
using lorderio.mpos.sdk.services.communication.host;
using lorderio.mpos.framework.ped;
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.services.communication.ped;
using lorderio.mpos.sdk.services.communication.ped;

namespace lorderio.pedsdkandroidlib.sdk
{
    public class MPos
    {
        /// <summary>
        /// With no access modifier the constructor is private, so the class is used only through
        /// its static members.
        /// </summary>
        MPos()
        {
        }

        /// <summary>
        /// Set after the first registration pass, so later create calls skip registering the
        /// factories again.
        /// </summary>
        private static bool registered = false;

        /// <summary>
        /// Triggers the register of the services responsible for the communication between the Mobile Application and the Peripheral and Host communication.
        /// </summary>
        private static void RegisterServices()
        {
            if (!registered)
            {
                //Register Bluetooth Service Factory
                ServiceManager.Register<Bluetooth>(new BluetoothProviderFactory());

                //Register TCP Service Factory
                ServiceManager.Register<Tcp>(new TcpProviderFactory());

                //Register Payment Service Factory
                ServiceManager.Register<PaymentProvider>(new PaymentProviderFactory());

                //Register Ped Factory
                ServiceManager.Register<Ped>(new PedFactory());

                //Register Http Provider Factory
                ServiceManager.Register<HostCommunicationProvider>(new HttpProviderFactory());
            }

            registered = true;
        }

        public static PaymentProvider createProviderMock()
        {
            RegisterServices();

            // The cast throws InvalidCastException if ServiceManager returns an object that is not
            // a PaymentProvider.
            return (PaymentProvider)ServiceManager.Create<PaymentProvider>(ProviderMode.MOCK);
        }

        public static PaymentProvider createProviderTest()
        {
            RegisterServices();

            return (PaymentProvider)ServiceManager.Create<PaymentProvider>(ProviderMode.TEST);

        }

        public static PaymentProvider createProviderLive()
        {
            RegisterServices();

            return (PaymentProvider)ServiceManager.Create<PaymentProvider>(ProviderMode.LIVE);

        }
    }     
}

/*
 * Finds a PED and wraps it in a Ped service. discover chooses a method by the provider's runtime
 * type, and discoverAll probes Bluetooth and TCP together. Each path lists devices and keeps those
 * for which ServiceManager.Create<Ped> returns a Ped. It reports problems through
 * onDeviceDetectionError and asks the listener to choose when more than one device remains. It
 * then points the matching provider at the chosen device and creates the Ped over it.
 */
using PedSDK_Win;
using System;
using System.Threading.Tasks;
using lorderio.mpos.framework.device;
using lorderio.mpos.framework.helpers;
using lorderio.mpos.framework.helpers.communication.support;
using lorderio.mpos.framework.modifiers;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.wrapper;
using lorderio.mpos.framework.ped.events;
using lorderio.mpos.framework.services;
using lorderio.mpos.framework.services.communication;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.services.communication.ped;
using lorderio.mpos.framework.services.communication.ped.model;
using lorderio.mpos.framework.services.communication.provider;
using lorderio.mpos.framework.services.storage;
using lorderio.mpos.sdk.services.communication.ped.providers;
using Strings = lorderio.mpos.framework.payments.wrapper.callback;
using Services = lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.payments.wrapper.callback;
using lorderio.mpos.framework.payments.data;
using System.Collections.Generic;
using lorderio.mpos.framework.status;
using lorderio.mpos.framework.services.communication.ped.exceptions;


namespace lorderio.mpos.framework.ped
{
    /// <summary>
    /// Class responsible to discover the Ped device.
    /// Provides the type(s) of communication channels available.
    /// </summary>
    public class PedDiscovery
    {

        /// <summary>
        /// Internal helper method which discovers the associated Ped over all the available channels (Bluetooth and Tcp).
        /// 
        /// See PedCommunicationProvider implementations for example channels (Bluetooth and Tcp)
        /// </summary>
        private static async Task<Ped> _discoverAll(List<Device> pedList, PaymentListenerHandler paymentListenerHandler)
        {
            // Both providers are built fresh on every call, and the TCP one receives pedList.
            var bluetoothProvider = (Bluetooth)Connectivity.bluetooth();
            var tcpProvider = (Tcp)Connectivity.tcp("", 0, pedList);

            IList<Device> devices = new List<Device>();

            try
            {
                var devicesBT = await bluetoothProvider.getDevices();
                devices = (List<Device>)devicesBT;
                devices = filterBluetoothDevices(devices, bluetoothProvider, paymentListenerHandler);
            }
            catch (Exception)
            {
                // ignore exceptions and just continue another provider may work
            }

            // TCP devices are appended after whatever the Bluetooth block left in devices. With
            // two Bluetooth devices and one TCP device, the listener sees indices 0 and 1 for
            // Bluetooth and 2 for TCP.
            try
            {
                var tcpDevs = await tcpProvider.getDevicesAsync();
                // The filter only tests ServiceManager.Create<Ped> against the provider it is
                // given, so it serves TCP devices as well.
                foreach (var dev in filterBluetoothDevices((List<Device>)tcpDevs, tcpProvider, paymentListenerHandler))
                {
                    devices.Add(dev);
                }
            }
            catch (Exception)
            {
                // ignore exceptions and just continue another provider may work
            }

            if (devices.Count == 0)
            {
                paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.NoDeviceDetected);
                return null;
            }

            // With exactly one device, that device is used without asking the listener.
            var selection = 0;
            if (devices.Count > 1)
            {
                // let the user pick which one
                selection = await paymentListenerHandler.onDeviceSelection(getDeviceNames(devices));
                // This check also catches the -1 that PaymentListenerHandler.onDeviceSelection
                // returns when the listener throws.
                if (selection < 0 || selection >= devices.Count)
                {
                    paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.InvalidDeviceIndex);
                    return null;
                }
            }

            var device = devices[selection];
            // Any connection type other than TYPE_BT is routed to the TCP provider.
            var connectionType = device.GetConnectionType();
            if (connectionType == ConnectionType.TYPE_BT)
            {
                bluetoothProvider.setDevice(device);
                // The Ped is created anew for the chosen device, because the ones built while
                // filtering were not kept.
                Ped ped = (Ped)ServiceManager.Create<Ped>(devices[selection].getDeviceName(), bluetoothProvider, paymentListenerHandler);
                return ped;
            }
            else
            {
                tcpProvider.setDevice(device);
                Ped ped = (Ped)ServiceManager.Create<Ped>(devices[selection].getDeviceName(), tcpProvider, paymentListenerHandler);
                return ped;
            }
        }

        /// <summary>
        /// Internal helper method specific to search for Ped devices connected via BlueTooth (BT)
        /// </summary>
        private static async Task<Ped> discoverBluetooth(PedCommunicationProvider pedCommProvider, PaymentListenerHandler paymentListenerHandler)
        {
            var bluetoothProvider = (Bluetooth)pedCommProvider;
            IList<Device> devices;
            // Only the two Bluetooth-state exceptions become listener errors, and any other
            // exception from getDevices propagates to the caller.
            try
            {
                var devicesTmp = await bluetoothProvider.getDevices();
                devices = (List<Device>)devicesTmp;
            }
            catch (BluetoothNotAvailableException)
            {
                paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.BluetoothNotAvailable);
                return null;
            }
            catch (BluetoothNotEnableException)
            {
                paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.BluetoothNotEnable);
                return null;
            }

            devices = filterBluetoothDevices(devices, pedCommProvider, paymentListenerHandler);
            if (devices.Count == 0)
            {
                paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.NoDeviceDetected);
                return null;
            }

            var selection = 0;
            if (devices.Count > 1)
            {
                // let the user pick which one
                selection = await paymentListenerHandler.onDeviceSelection(getDeviceNames(devices));
                if (selection < 0 || selection >= devices.Count)
                {
                    paymentListenerHandler.onDeviceDetectionError(DeviceDiscoveryStatus.InvalidDeviceIndex);
                    return null;
                }
            }

            bluetoothProvider.setDevice(devices[selection]);

            Ped ped = (Ped)ServiceManager.Create<Ped>(devices[selection].getDeviceName(), pedCommProvider, paymentListenerHandler);
            return ped;
        }

        /// <summary>
        /// Internal helper method to discover the Ped device depending on the type of the PedCommunicationProvider.
        /// </summary>
        internal static async Task<Ped> discover(PedCommunicationProvider pedCommProvider, PaymentListenerHandler paymentListenerHandler)
        {
            // A null handler makes the method return null without reporting anything.
            if (paymentListenerHandler == null)
            {
                return null;
            }

            // Dispatch is by runtime type, and a provider that is neither Bluetooth nor Tcp yields
            // null.
            if (pedCommProvider is Bluetooth)
            {
                return await discoverBluetooth(pedCommProvider, paymentListenerHandler);
            }
            else if (pedCommProvider is Tcp)
            {
                // discoverTcp returns null for every input, so a Tcp provider yields no Ped here.
                return discoverTcp(pedCommProvider, paymentListenerHandler);
            }

            return null;
        }

        /// <summary>
        /// Internal helper method which discovers the associated Ped over all the available channels.
        /// 
        /// See PedCommunicationProvider implementations for example channels (Bluetooth and Tcp)
        /// </summary>
        internal static async Task<Ped> discoverAll(List<Device> pedList, PaymentListenerHandler paymentListenerHandler)
        {
            return await _discoverAll(pedList, paymentListenerHandler);
        }
        /// <summary>
        /// Internal helper method specific to search for Ped devices connected via TCP IP
        /// </summary>
        private static Ped discoverTcp(PedCommunicationProvider pedCommProvider, PaymentListenerHandler paymentListenerHandler)
        {
            return null;
        }

        /// <summary>
        /// Builds a Ped for each device only to test it, and keeps the device when
        /// ServiceManager.Create&lt;Ped&gt; returns non-null. Input order is preserved, which fixes
        /// the indices offered to the listener.
        /// </summary>
        private static IList<Device> filterBluetoothDevices(IList<Device> devices, PedCommunicationProvider pedCommProvider, PaymentListenerHandler paymentListenerHandler)
        {
            IList<Device> tmp = new List<Device>();

            foreach (var dev in devices)
            {
                Ped ped = (Ped)ServiceManager.Create<Ped>(dev.getDeviceName(), pedCommProvider, paymentListenerHandler);
                if (ped != null)
                {
                    tmp.Add(dev);
                }
            }
            return tmp;
        }

        /// <summary>
        /// Names follow device order, so the index the listener returns maps straight back into
        /// devices.
        /// </summary>
        private static IList<String> getDeviceNames(IList<Device> devices)
        {
            IList<String> deviceNames = new List<String>();

            foreach (var device in devices)
            {
                deviceNames.Add(device.getDeviceName());
            }

            return deviceNames;
        }
    }
}

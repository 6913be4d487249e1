/*
 * Wraps a PaymentListener so that payment and discovery code can notify it without a listener
 * failure reaching them. Each void notification is posted through MainThreadExecutor.Run inside a
 * try block that discards exceptions. Device selection is awaited directly and falls back to -1.
 * OnDeleteReversalComplete is the one forwarder without a guard.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lorderio.mpos.framework.helpers;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.ped.events;
using lorderio.mpos.framework.status;

namespace lorderio.mpos.framework.payments
{
    sealed class PaymentListenerHandler : PaymentListener
    {
        PaymentListener listener;

        private PaymentListenerHandler(PaymentListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Rejects a null listener with ArgumentException, so later forwarding never dereferences
        /// null. Each call builds a new wrapper.
        /// </summary>
        public static PaymentListenerHandler create(PaymentListener listener)
        {
            if (listener == null)
            {
                throw new System.ArgumentException("PaymentListener must not be NULL!");
            }

            return new PaymentListenerHandler(listener);
        }

        /// <summary>
        /// Every guarded forwarder below follows this pattern. Only exceptions that surface from
        /// MainThreadExecutor.Run itself are swallowed here.
        /// </summary>
        public void OnBatteryStatusChange(BatteryEvent status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnBatteryStatusChange(status); });
            }
            catch (Exception)
            {
            }
        }
        public void OnDeviceStatusChange(DeviceEvent status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnDeviceStatusChange(status); });
            }
            catch (Exception)
            {
            }
        }
        public void OnCardStatusChange(CardEvent status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnCardStatusChange(status); });
            }
            catch (Exception)
            {
            }
        }

        public void OnKeyStatusChange(KeyEvent status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnKeyStatusChange(status); });
            }
            catch (Exception)
            {
            }
        }

        public void OnInfo(InfoEvent status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnInfo(status); });
            }
            catch (Exception)
            {
            }
        }

        public void OnAllReversals(List<ReversalInfo> reversalInfo)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnAllReversals(reversalInfo); });
            }
            catch (Exception)
            {
            }
        }

        public void OnQRCodeInfo(QRCodeInfoEvent info)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnQRCodeInfo(info); });
            }
            catch (Exception)
            {
            }
        }

        public void OnAuthorisationProcessing()
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnAuthorisationProcessing(); });
            }
            catch (Exception)
            {
            }
        }

        public void onComplete(PaymentResult result)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.onComplete(result); });
            }
            catch (Exception)
            {
            }
        }

        public void onDeviceDetectionError(DeviceDiscoveryStatus status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.onDeviceDetectionError(status); });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Awaited directly rather than through MainThreadExecutor, so the listener's chosen index
        /// is returned. If the listener throws, -1 is returned, and PedDiscovery's range check
        /// reports it as InvalidDeviceIndex.
        /// </summary>
        public async Task<int> onDeviceSelection(IList<String> deviceNames)
        {
            int deviceSelection = -1;

            try
            {
                deviceSelection = await listener.onDeviceSelection(deviceNames);
            }
            catch (Exception)
            {
            }

            return deviceSelection;
        }

        public void OnStartDeviceConnectionStateChanged(ConnectionStatus status)
        {
            try
            {
                MainThreadExecutor.Run(() => { listener.OnStartDeviceConnectionStateChanged(status); });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without a try block, an exception from Run propagates to the caller, CallbackHandler.
        /// </summary>
        public void OnDeleteReversalComplete(int resultStatus)
        {
            MainThreadExecutor.Run(() => { listener.OnDeleteReversalComplete(resultStatus); });
        }
    }
}

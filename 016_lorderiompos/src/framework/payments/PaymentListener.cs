/*
 * Declares the callbacks a client implements and hands to PaymentProvider's process, getReversals
 * and deleteReversal methods, so results arrive here rather than as return values. Most members
 * return void and only report changes in connection, battery, device, card, key, info, QR code,
 * completion and reversal state.
 */
using lorderio.mpos.framework.ped.events;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.status;
using System.Collections.Generic;
using System.Threading.Tasks;
using lorderio.mpos.framework.payments.wrapper.services;

namespace lorderio.mpos.framework.payments {
    public interface PaymentListener {
        /// <summary>
        /// Device selection is the only callback that answers back, giving an int asynchronously
        /// for the list of names it was shown.
        /// </summary>
        Task<int> onDeviceSelection(IList<string> deviceNames);
        void OnStartDeviceConnectionStateChanged(ConnectionStatus status);
        void onDeviceDetectionError(DeviceDiscoveryStatus status);

        void OnBatteryStatusChange(BatteryEvent status);
        void OnDeviceStatusChange(DeviceEvent status);
        void OnCardStatusChange(CardEvent status);
        void OnKeyStatusChange(KeyEvent status);
        void OnInfo(InfoEvent status);
        void OnAuthorisationProcessing();
        void OnQRCodeInfo(data.QRCodeInfoEvent info);
        void onComplete(PaymentResult result);

        //Reversal Callbacks
        void OnAllReversals(List<ReversalInfo> reversalInfo);
        void OnDeleteReversalComplete(int resultStatus);
    }
}

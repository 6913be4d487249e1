// Stand-in for the native card-payment engine that 015's PaymentProvider wraps (a Windows library that can't be had):
// the members PaymentProvider calls, compiled into the SDK's assembly. It does the engine's work through the
// callbacks the SDK gives it: a card purchase on a connected PED sends the PED "READ <cents>" and takes back
// "CARD <pan> <entry mode>" (PedWrite/PedRead); every transaction goes to the payment host through HostComm (the SDK's
// own HTTP code) as JSON to "transactions" (purchase, refund) or "reconciliation"; the payment completes with what the
// host answered: approved (its transaction id and date), declined, or a communication error when it did not answer.
// Cancel completes the running payment as cancelled by the user.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using lorderio.mpos.framework.modifiers;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.status;

namespace PedSDK_Win
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LORDERIOPaymentProvider7
    {
        public long Handle;
    }

    internal static unsafe class NativeModule
    {
        public static void* @new(uint size) => (void*)Marshal.AllocHGlobal((int)size);

        public static void delete(void* memory, uint size) => Marshal.FreeHGlobal((IntPtr)memory);

        public static LORDERIOPaymentProvider7* ConstructPaymentProvider(LORDERIOPaymentProvider7* provider, bool mock)
        {
            provider->Handle = mock ? 1 : 2;
            return provider;
        }
    }

    public sealed partial class PaymentProvider
    {
        private const int Completion = 0x1000;
        private string _credentials = "{}";
        private volatile bool _cancelled;

        private unsafe void ReleaseNativeProvider()
        {
            if (paymentProvider != null) NativeModule.delete(paymentProvider, 8u);
            paymentProvider = null;
        }

        private void setProviderCallbacks() { }

        public void setCredentials(string credentials)
        {
            _credentials = credentials;
            m_SetToVaultDelegate?.Invoke("credentials", credentials);
        }

        public void cancel() => _cancelled = true;

        /// <summary>
        /// Requests for the engine's own records: it keeps no reversals, so the list is empty and a deletion finds
        /// nothing.
        /// </summary>
        public void processMessageType(int type, string message = "")
        {
            Task.Run(() =>
            {
                if (type == 0) m_CallbackDelegate?.Invoke(0, "{\"reversalinfo\":[]}");
                else if (type == 1) m_CallbackDelegate?.Invoke(1, "{\"resultStatus\":1}");
            });
        }

        /// <param name="prd">1 for the live host, 0 for the test host</param>
        /// <param name="pedType">the connected PED's type, -1 without one</param>
        public void process(int prd, int pedType, string paymentInfoJson)
        {
            _cancelled = false;
            Task.Run(() =>
            {
                // The caller's window needs a moment before it can take the answer.
                Thread.Sleep(1000);
                var info = JsonBuilder<PaymentInfo>.FromJson(paymentInfoJson);
                m_EventDelegate(Completion, JsonBuilder<PaymentResult>.ToJson(Run(info, pedType)));
            });
        }

        private PaymentResult Run(PaymentInfo info, int pedType)
        {
            string card = "";
            if (info.method == PaymentMethod.CARD && pedType >= 0 && info.type != PaymentType.PT_REFUND)
            {
                int cents = (int)Math.Round(info.card.appTx.details.amount * 100);
                m_PedWriteDelegate(System.Text.Encoding.ASCII.GetBytes($"READ {cents}\n"));
                string read = System.Text.Encoding.ASCII.GetString(m_PedReadDelegate(256)).Trim();
                if (!read.StartsWith("CARD ")) return PaymentResult.Error(info, PaymentStatus.DeviceError);
                card = read.Substring(5);
            }
            if (_cancelled) return PaymentResult.Error(info, PaymentStatus.UserCancelled);
            bool reconciliation = info.type == PaymentType.PT_RECONCILIATION;
            var appTx = reconciliation ? null : info.card.appTx;
            string request = reconciliation
                ? $"{{\"credentials\":{_credentials},\"id\":\"{info.reconciliation?.id}\"}}"
                : $"{{\"credentials\":{_credentials},\"type\":\"{(int)info.type}\",\"id\":\"{appTx.id?.TrimEnd('\0')}\",\"amount\":{appTx.details.amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}," +
                  $"\"card\":\"{card}\",\"original\":\"{info.card.oriTx?.recepientId}\"}}";
            string answer = m_HostCommDelegate(reconciliation ? "reconciliation" : "transactions", request, 30000, "application/json");
            if (string.IsNullOrEmpty(answer)) return PaymentResult.Error(info, PaymentStatus.CommError);
            var host = JsonBuilder<HostAnswer>.FromJson(answer);
            var result = PaymentResult.Error(info, host.approved ? PaymentStatus.Success : PaymentStatus.Declined);
            if (result.financial != null)
            {
                result.financial.recipientTx = new PaymentTransaction { id = host.id, dateTime = host.dateTime };
                result.financial.tx.id = host.id;
                // The entry mode the PED read (the last word of its answer), not the one the SDK's result simulates.
                if (card != "")
                    result.financial.entryMode = card.EndsWith("CONTACTLESS") ? PaymentEntryMode.CARD_CHIP_CONTACTLESS
                        : card.EndsWith("CHIP") ? PaymentEntryMode.CARD_CHIP_CONTACT : PaymentEntryMode.CARD_MAGSTRIPE;
            }
            if (reconciliation)
                result.reconciliation = new ReconciliationResult { id = host.id, dateTime = host.dateTime, items = host.items };
            return result;
        }

        [System.Runtime.Serialization.DataContract]
        private class HostAnswer
        {
            [System.Runtime.Serialization.DataMember] public bool approved { get; set; }
            [System.Runtime.Serialization.DataMember] public string id { get; set; }
            [System.Runtime.Serialization.DataMember] public string dateTime { get; set; }
            [System.Runtime.Serialization.DataMember] public System.Collections.Generic.List<ReconciliationItem> items { get; set; }
        }
    }
}

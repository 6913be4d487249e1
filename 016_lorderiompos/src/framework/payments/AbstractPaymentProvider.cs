/*
 * Bridges the SDK's PaymentProvider to the app. The constructor registers callbacks through which
 * the SDK writes to and reads from the PED, sends host requests, reads device info, vault values
 * and data files, and raises events. A process or processAsync call passes a counter check, then
 * _process takes a static one-slot semaphore, refreshes device info, wraps the listener and hands
 * the PaymentInfo to the subclass's process. SDK events are parsed in EventHandler and forwarded
 * to the wrapped listener, and COMPLETION decrements the counter and disconnects the PED. Reversal
 * requests go to the subclass through processMessageType, and their answers return through
 * CallbackHandler.
 */
using PedSDK_Win;
using CliTestConsole.lorderio.mpos.framework.helpers;
using lorderio.mpos.framework.device;
using lorderio.mpos.framework.helpers;
using lorderio.mpos.framework.helpers.communication.support;
using lorderio.mpos.framework.modifiers;
using lorderio.mpos.framework.ped.events;
using lorderio.mpos.framework.services.communication.http;
using lorderio.mpos.framework.services.communication.host;
using lorderio.mpos.framework.services.communication.ped;
using lorderio.mpos.framework.services.communication.ped.model;
using lorderio.mpos.framework.services.storage;
using lorderio.mpos.sdk.services.storage;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Strings = lorderio.mpos.framework.payments.wrapper.callback;
using Services = lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.payments.wrapper;
using lorderio.mpos.framework.payments.wrapper.callback;
using lorderio.mpos.framework.payments.wrapper.services;
using lorderio.mpos.framework.payments.data;
using static lorderio.mpos.framework.payments.data.PaymentInfo;

namespace lorderio.mpos.framework.payments
{
    abstract class AbstractPaymentProvider : PaymentProvider
    {
        /// <summary>
        /// Set anew by every _process, deleteReversal and getReversals call, so EventHandler and
        /// CallbackHandler forward to whichever listener was set last. It must be set before the
        /// SDK raises an event or callback that reaches them.
        /// </summary>
        protected PaymentListenerHandler paymentListenerHandler;
        /// <summary>
        /// Set only by the three-argument _process, and the two-argument path leaves any earlier
        /// value in place. The PED read and write callbacks, cancel and the COMPLETION event read
        /// it.
        /// </summary>
        protected PedCommunicationProvider pedCommProvider;
        protected HostCommunicationProvider hostCommProvider;
        /// <summary>
        /// Created once in the constructor with the mock flag and never replaced here.
        /// </summary>
        protected PedSDK_Win.PaymentProvider paymentProvider;
        /// <summary>
        /// DeviceInfoHandler fills it only while it is null. At the start of each payment the old
        /// instance's watcher is stopped and a fresh instance is fetched.
        /// </summary>
        protected DeviceInfo deviceInfo;

        public List<Device> pedList = new List<Device>();

        /// <summary>
        /// Counts payments started and not yet completed. Calls beyond MaxTransactionCounter are
        /// dropped without any notice. It is decremented on a COMPLETION event or when processing throws.
        /// </summary>
        private int transactionCounter = 0;
        private const int MaxTransactionCounter = 2;

        private static String VALT_APP_KEY = "lorderio.mpos.sdk";

        public static bool PRD = false;
        protected abstract HostCommunicationProvider CreateHostProvider();
        protected abstract Task process(PaymentInfo info);

        protected abstract void processMessageType(int type, string message);
        protected abstract void processMessageType(int type);


        /// <summary>
        /// Static, so payments are serialised across every provider instance. With the counter
        /// limit of two, a second payment that passes the check waits here until the first one's
        /// process(info) returns.
        /// </summary>
        private static SemaphoreSlim semaphoreLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// CreateHostProvider is dispatched to the subclass before the derived constructor body has
        /// run, so an override cannot rely on fields that constructor sets. The SDK provider is
        /// then built with the mock flag and given ten delegates, all bound to this instance.
        /// </summary>
        public AbstractPaymentProvider(bool mock)
        {
            hostCommProvider = CreateHostProvider();
            paymentProvider = new PedSDK_Win.PaymentProvider(mock);
            paymentProvider.setCallbacks(
                new EventDelegate(EventHandler),
                new PedWriteDelegate(PedWriteHandler),
                new PedReadDelegate(PedReadHandler),
                new HostCommDelegate(HostCommHandler),
                new DeviceInfoDelegate(DeviceInfoHandler),
                new SetToVaultDelegate(setToVaultHandler),
                new GetFromVaultDelegate(getFromVaultHandler),
                new WriteDataFileDelegate(WriteDataFileHandler),
                new ReadDataFileDelegate(ReadDataFileHandler),
                new CallbackDelegate(CallbackHandler));
        }

        /// <summary>
        /// Dispatches on the CallbackTypes value and returns JSON only for CheckConnectivity. The
        /// reversal responses are forwarded to the listener and return an empty string, as do
        /// unknown types.
        /// </summary>
        protected string CallbackHandler(int type, string message)
        {
            string resultJson = string.Empty;

            switch ((CallbackTypes)type)
            {
                case CallbackTypes.ResponseReversals:

                    var requestReversal = JsonBuilder<GetReversalsResponse1>.FromJson(message);

                    // Goes to the listener stored by the most recent getReversals or
                    // deleteReversal call.
                    this.paymentListenerHandler.OnAllReversals(requestReversal.reversalinfo);
                    break;

                case CallbackTypes.ResponseDeleteReversal:

                    var valuesDeleteReversal = JsonBuilder<DeleteReversalResponse1>.FromJson(message);

                    this.paymentListenerHandler.OnDeleteReversalComplete(valuesDeleteReversal.resultStatus);
                    break;

                case CallbackTypes.CheckConnectivity:
                    // The answer is synchronous: the SDK gets a JSON object holding
                    // haveConnectivity as this method's return value.
                    var haveConnectivity = hostCommProvider.checkConnectivity();
                    var responseConnectionAvailable = new CheckConnectivityResponseWrapper { haveConnectivity = haveConnectivity };
                    resultJson = JsonBuilder<CheckConnectivityResponseWrapper>.ToJson(responseConnectionAvailable);
                    break;

                default:
                    break;
            }
            return resultJson;
        }

        /// <summary>
        /// The cast to uint lets the SDK's int be compared with the uint EventType constants. Each
        /// case matches one exact value, so a combined value such as 0x3 falls to default and is
        /// ignored.
        /// </summary>
        protected void EventHandler(int type, string eventInfo)
        {
            switch ((uint)type)
            {
                case EventType.DEVICE_STATUS:
                    DeviceEvent deviceEvent = JsonBuilder<DeviceEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnDeviceStatusChange(deviceEvent);
                    break;

                case EventType.CARD_STATUS:
                    CardEvent cardEvent = JsonBuilder<CardEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnCardStatusChange(cardEvent);
                    break;

                case EventType.KEY_STATUS:
                    KeyEvent keyEvent = JsonBuilder<KeyEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnKeyStatusChange(keyEvent);
                    break;

                case EventType.BATTERY_STATUS:
                    BatteryEvent batteryEvent = JsonBuilder<BatteryEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnBatteryStatusChange(batteryEvent);
                    break;

                case EventType.INFO_STATUS:
                    InfoEvent infoEvent = JsonBuilder<InfoEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnInfo(infoEvent);
                    break;

                case EventType.QRCODE_INFO:
                    QRCodeInfoEvent qrCodeInfoEvent = JsonBuilder<QRCodeInfoEvent>.FromJson(eventInfo);
                    paymentListenerHandler.OnQRCodeInfo(qrCodeInfoEvent);
                    break;

                case EventType.AUTHORISATION_PROCESSING:
                    paymentListenerHandler.OnAuthorisationProcessing();
                    break;

                case EventType.COMPLETION:
                    // Balances the increment made in process or processAsync. The listener is told
                    // before the PED link is closed.
                    transactionCounter--;
                    Console.WriteLine("Counter = " + transactionCounter);
                    paymentListenerHandler.onComplete(JsonBuilder<PaymentResult>.FromJson(eventInfo));
                    // Null when no payment has yet gone through the three-argument path.
                    if (pedCommProvider != null)
                    {
                        pedCommProvider.disconnect();
                    }
                    break;

                case EventType.QRCODE_READ_BY_USER:
                    Console.WriteLine("QRCODE_READ_BY_USER");

                    break;

                default:
                    break;
            }
        }



        /// <summary>
        /// Blocks the SDK's calling thread until the async write finishes, then returns its int
        /// result. Task.Run moves the await onto the thread pool, so blocking on Result does not
        /// depend on the caller's synchronization context to resume.
        /// </summary>
        protected int PedWriteHandler(byte[] data)
        {
            return Task.Run(async () =>
            {
                return await pedCommProvider.write(data);

            }).Result;
        }

        protected byte[] PedReadHandler(uint length)
        {
            var bytesRead = Task.Run(async () =>
            {
                return await pedCommProvider.read(length);

            });

            // A null read result becomes an empty array, so the SDK never receives null.
            if (bytesRead.Result == null)
            {
                return new byte[0];
            }
            return bytesRead.Result;
        }

        /// <summary>
        /// Blocks in the same way as PedWriteHandler until the host request finishes, then returns
        /// its string response to the SDK.
        /// </summary>
        protected string HostCommHandler(string url, string data, int timeoutMillis, string mediaType)
        {
            var commResult = new CommResult();
            var bytesRead = Task.Run(async () =>
            {
                return await hostCommProvider.request(url, data, timeoutMillis, mediaType, commResult);

            });

            return bytesRead.Result;
        }

        /// <summary>
        /// Serializes the device info to JSON for the SDK, fetching it here only if no payment has
        /// set it yet.
        /// </summary>
        protected string DeviceInfoHandler()
        {
            // cache for speed
            if (deviceInfo == null)
            {
                deviceInfo = DeviceInfo.getDeviceInfo();
            }

            return JsonBuilder<DeviceInfo>.ToJson(deviceInfo);
        }

        protected void setToVaultHandler(String key, String value)
        {
            VaultHelper.saveValue(key, value);
        }

        /// <summary>
        /// Any exception from the vault, not only a missing key, yields String.Empty, so the SDK
        /// cannot tell an absent value from a failed read.
        /// </summary>
        protected String getFromVaultHandler(String key)
        {
            String value = String.Empty;

            try
            {
                value = VaultHelper.getValue(key);
            }
            catch (Exception)
            {
                // this is just to avoid a crash when there is no value
            }

            return value;
        }

        /// <summary>
        /// Blocks on the async write. A faulted or cancelled task surfaces from Wait as
        /// AggregateException and, like a disposed object, is reported as false. Otherwise the
        /// method returns the write's own bool.
        /// </summary>
        protected bool WriteDataFileHandler(string fileName, string data)
        {
            var fileHandler = FileHandler.create(fileName);
            var t = fileHandler.WriteAsync(data);

            try
            {
                t.Wait();
            }
            catch (AggregateException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return t.Result;
        }

        /// <summary>
        /// Follows the same pattern as WriteDataFileHandler. A failure returns an empty string,
        /// which looks the same as an empty file.
        /// </summary>
        protected string ReadDataFileHandler(string fileName)
        {
            var fileHandler = FileHandler.create(fileName);
            var t = fileHandler.ReadAsync();

            try
            {
                t.Wait();
            }
            catch (AggregateException)
            {
                return "";
            }
            catch (ObjectDisposedException)
            {
                return "";
            }

            return t.Result;
        }


        /// <summary>
        /// This variant serves process(listener, info). It does not touch pedCommProvider, which
        /// keeps its previous value.
        /// </summary>
        private async Task _process(PaymentListener listener, PaymentInfo info)
        {
            await semaphoreLock.WaitAsync();
            try
            {

                deviceInfo?.StopWatcher();
                deviceInfo = DeviceInfo.getDeviceInfo();
                paymentListenerHandler = PaymentListenerHandler.create(listener);

                await process(info);
            }
            catch (Exception)
            {
                // Frees the slot taken by the caller's increment when processing fails, then
                // rethrows so the caller's fault continuation runs.
                transactionCounter--;
                throw;
            }
            finally
            {
                semaphoreLock.Release();
            }
        }

        private void _setCredentials(PaymentCredentials credentials)
        {
            var json = JsonBuilder<PaymentCredentials>.ToJson(credentials);

            paymentProvider.setCredentials(json);
        }

        /// <summary>
        /// Serializes the credentials to JSON and passes them to the SDK on a pool thread. The
        /// returned task completes after the SDK call returns.
        /// </summary>
        public async Task setCredentialsAsync(PaymentCredentials credentials)
        {
            await Task.Run(() =>
            {
                _setCredentials(credentials);
            }

            );
        }


        /// <summary>
        /// Queues the same work and returns at once, so the SDK may not yet hold the credentials
        /// when this returns.
        /// </summary>
        public void setCredentials(PaymentCredentials credentials)
        {
            Task.Run(() =>
            {
                paymentProvider.setCredentials(JsonBuilder<PaymentCredentials>.ToJson(credentials));
            }

            );
        }

        /// <summary>
        /// Exceptions are written to the console and passed on to the caller; the listener gets no
        /// failure callback. The counter is decremented on an exception or a COMPLETION event.
        /// </summary>
        private async Task _process(PaymentListener listener, PaymentInfo info, PedCommunicationProvider pedCommProvider)
        {
            await semaphoreLock.WaitAsync();
            try
            {

                deviceInfo?.StopWatcher();
                deviceInfo = DeviceInfo.getDeviceInfo();
                // Stored on the instance so that the PED read and write callbacks, cancel and
                // COMPLETION all use this provider.
                this.pedCommProvider = pedCommProvider;
                paymentListenerHandler = PaymentListenerHandler.create(listener);

                await process(info);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                transactionCounter--;
                throw;
            }
            finally
            {
                semaphoreLock.Release();
            }
        }

        /// <summary>
        /// Awaits the whole payment path, so an exception from _process reaches the caller rather
        /// than becoming a listener callback. With two payments in flight the check 2 &lt; 2 is
        /// false, and the task completes having done nothing.
        /// </summary>
        public async Task processAsync(PaymentListener listener, PaymentInfo info, PedCommunicationProvider pedCommProvider)
        {
            await Task.Run(async () =>
            {
                if (transactionCounter < MaxTransactionCounter)
                {
                    transactionCounter++;
                    Console.WriteLine("Counter = " + transactionCounter);
                    await _process(listener, info, pedCommProvider);
                }
            }
            );
        }

        /// <summary>
        /// Starts the payment on the thread pool and returns immediately, so results reach the
        /// caller only through the listener.
        /// </summary>
        public void process(PaymentListener listener, PaymentInfo info, PedCommunicationProvider pedCommProvider)
        {
            Task.Run(async () =>
            {
                if (transactionCounter < MaxTransactionCounter)
                {
                    transactionCounter++;
                    Console.WriteLine("Counter = " + transactionCounter);
                    await _process(listener, info, pedCommProvider);
                }
            }
            // Nothing awaits this task: a payment that fails with an exception is reported to the
            // listener as an interface error.
            ).ContinueWith(failed => PaymentListenerHandler.create(listener).onComplete(
                PaymentResult.Error(info, lorderio.mpos.framework.status.PaymentStatus.InterfaceError)), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Works like the three-argument overload, but uses the _process variant that keeps the
        /// current pedCommProvider.
        /// </summary>
        public void process(PaymentListener listener, PaymentInfo info)
        {
            Task.Run(async () =>
            {
                if (transactionCounter < MaxTransactionCounter)
                {
                    transactionCounter++;
                    Console.WriteLine("Counter = " + transactionCounter);
                    await _process(listener, info);
                }
            }
            // Nothing awaits this task: a payment that fails with an exception is reported to the
            // listener as an interface error.
            ).ContinueWith(failed => PaymentListenerHandler.create(listener).onComplete(
                PaymentResult.Error(info, lorderio.mpos.framework.status.PaymentStatus.InterfaceError)), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Asks the SDK to cancel, then closes the PED link if one is open, using the provider
        /// stored by the last three-argument payment.
        /// </summary>
        public void cancel()
        {
            if (paymentProvider != null)
            {
                paymentProvider.cancel();
            }
            if (pedCommProvider != null)
            {
                if (pedCommProvider.isConnected())
                {
                    pedCommProvider.disconnect();
                }
            }
        }

        public async Task cancelAsync()
        {
            await Task.Run(() =>
            {
                cancel();
            }
            );
        }

        /// <summary>
        /// Hands a delete-reversal request to the subclass and returns. The outcome arrives later,
        /// when the SDK raises ResponseDeleteReversal in CallbackHandler, which calls
        /// OnDeleteReversalComplete on the listener set here.
        /// </summary>
        public async void deleteReversal(PaymentListener listener, string txId)
        {
            await Task.Run(() =>
            {
                this.paymentListenerHandler = PaymentListenerHandler.create(listener);

                var request = new DeleteReversalRequest1
                {
                    txId = txId
                };

                string message = JsonBuilder<DeleteReversalRequest1>.ToJson(request);
                int type = (int)CallbackTypes.RequestDeleteReversal;

                this.processMessageType(type, message);

            }
               );
        }

        /// <summary>
        /// Follows the same flow as deleteReversal but sends no payload. The list comes back
        /// through CallbackHandler's ResponseReversals case to OnAllReversals.
        /// </summary>
        public async void getReversals(PaymentListener listener)
        {
            await Task.Run(() =>
            {
                
                this.paymentListenerHandler = PaymentListenerHandler.create(listener);

                int type = (int)CallbackTypes.RequestReversals;
                this.processMessageType(type);
            }
               );
        }

        /// <summary>
        /// Stores the caller's list reference itself rather than a copy.
        /// </summary>
        public void setPedList(List<Device> list)
        {
            pedList = list;
        }
    }
}

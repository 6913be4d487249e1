/*
 * Drives a network payment terminal through PaymentSdk over TCP/IP, keeping one SDK instance on
 * the shared ITPAState so later instances reuse it. Purchase, Refund, Cancel and Connect first run
 * Initialize. Initialize rebuilds the SDK when the requested IP differs from the recorded address,
 * initialises it with a pinned listener when uninitialised, waits out the Initializing state, and
 * logs in once the device reports TmInitialized. Purchase and Refund then open a
 * transaction-manager session holding one payment, start the payment or refund, poll while the
 * transaction is pre-started, and end the session in finally. The SDK changes state on its own, so
 * each transition is awaited by polling through WaitWhile with a timeout.
 */
using Newtonsoft.Json.Serialization;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using VerifoneSdk;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone
{
    public class TPAVerifoneP630 : BaseAPITPA
    {
        private PaymentSdk _paymentSDK;
        private VerifoneP630Listener _listener;
        /// <summary>
        /// A normal GCHandle keeps the listener object reachable while the SDK holds it; it is
        /// freed only when Initialize replaces the listener.
        /// </summary>
        private GCHandle _listenerHandle;
        /// <summary>
        /// Compared in Initialize with the SDK's recorded address to decide whether the SDK must be
        /// rebuilt.
        /// </summary>
        private string _requestedDeviceIP;

        public TPAVerifoneP630(TPARequestVerifoneP630 request, ITPAState state)
            : base(TPAModelEnum.VERIFONE_P630)
        {
            _state = state;
            _requestedDeviceIP = request.DeviceIP;

            // The SDK object stored on _state outlives this instance; the as-cast yields null if
            // the stored object is not a PaymentSdk.
            if (_state.SDK != null)
            {
                _paymentSDK = _state.SDK as PaymentSdk;
                _logger.Information("## Reusing existing SDK instance...");
            }
            else
            {
                _logger.Information("## Creating new SDK instance...");
                _paymentSDK = new PaymentSdk();
                _state.SDK = _paymentSDK;
            }

            // GetValueOrDefault returns a default structure when no device information exists, so
            // this logs that default State instead of throwing.
            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
        }

        /// <summary>
        /// Polls until condition turns false and returns true, or returns false once timeout
        /// elapses. Early passes only spin; once SpinWait would yield, each pass also sleeps
        /// sleepMs, so with 1000 ms and a 15 s timeout about 15 polls remain after spinning.
        /// execWhile runs on every pass and its result is ignored.
        /// </summary>
        private static bool WaitWhile(Func<bool> condition, TimeSpan timeout, Func<bool>? execWhile = null, int sleepMs = 50)
        {
            var stopwatch = Stopwatch.StartNew();
            var spinner = new SpinWait();

            while ((condition).Invoke())
            {
                if (stopwatch.Elapsed >= timeout)
                {
                    return false;
                }

                spinner.SpinOnce();

                if (execWhile != null)
                {
                    execWhile();
                }

                if (spinner.NextSpinWillYield)
                {
                    Thread.Sleep(sleepMs);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the settings passed to InitializeFromValues: the device address plus a fixed
        /// connection type.
        /// </summary>
        private Dictionary<string, string> ConfigureClientMode(string deviceIP)
        {
            //https://verifone-developer.atlassian.net/wiki/x/PoAqDQ

            var deviceInfo = new Dictionary<string, string>
                    {
                        { DEVICE_ADDRESS_KEY, deviceIP }, // Endereço TPA -> a TPA tem de estar na mesma sub rede do computador
                        { DEVICE_CONNECTION_TYPE_KEY, "tcpip" } //"tcpip"
                    };
            return deviceInfo;
        }

        /// <summary>
        /// Sends one ICMP echo. Any status other than Success, or any exception such as a malformed
        /// address, yields false.
        /// </summary>
        private bool ValidateDeviceIP(string ipAddress, int timeoutMs = 3000)
        {
            try
            {
                _logger.Information("Validating device IP: {IP}", ipAddress);

                using (var ping = new Ping())
                {
                    var reply = ping.Send(ipAddress, timeoutMs); // 🔹 envia 1 ping ICMP

                    if (reply.Status == IPStatus.Success)
                    {
                        _logger.Information("Device IP {IP} is reachable (RTT: {RoundtripTime}ms)", ipAddress, reply.RoundtripTime);
                        return true;
                    }
                    else
                    {
                        _logger.Warning("Device IP {IP} ping failed with status: {Status}", ipAddress, reply.Status);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error validating device IP {IP}", ipAddress);
                return false;
            }
        }

        /// <summary>
        /// Waits up to 15 s for LoggedIn. WaitWhile's result is not checked, so after a timeout the
        /// method returns whatever the state is.
        /// </summary>
        public void Login()
        {
            var ld = LoginCredentials.Create();
            ld.UserId = "TerminalConnector";
            ld.Password = "<PASSWORD>";
            ld.ShiftNumber = "1";
            _paymentSDK.TransactionManager.LoginWithCredentials(ld);

            WaitWhile(
                () => _paymentSDK.TransactionManager.State != TransactionManagerState.LoggedIn,
                timeout: TimeSpan.FromSeconds(15)
            );
        }

        /// <summary>
        /// Does nothing unless logged in; otherwise waits up to 15 s for the state to leave
        /// LoggedIn.
        /// </summary>
        public void Logout()
        {
            if (_paymentSDK.TransactionManager.State != TransactionManagerState.LoggedIn)
                return;

            _paymentSDK.TransactionManager.Logout();

            WaitWhile(
                () => _paymentSDK.TransactionManager.State == TransactionManagerState.LoggedIn,
                timeout: TimeSpan.FromSeconds(15)
            );
        }

        /// <summary>
        /// Does nothing unless a session is started, so every finally block can call it even when
        /// no session was opened.
        /// </summary>
        public void EndSession()
        {
            if (_paymentSDK.TransactionManager.State != TransactionManagerState.SessionStarted)
                return;

            _paymentSDK.TransactionManager.EndSession();

            WaitWhile(
                () => _paymentSDK.TransactionManager.State == TransactionManagerState.SessionStarted,
                timeout: TimeSpan.FromSeconds(15)
            );
        }

        /// <summary>
        /// Recursively removes the folder under the user's local application data. Failures are
        /// only logged, so initialisation continues.
        /// </summary>
        public void DeleteAppData()
        {
            _logger.Information("Clearing app data...");
            try
            {
                string conDataPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "TerminalConnectorService");

                if (Directory.Exists(conDataPath))
                    Directory.Delete(conDataPath, true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }

        public void Initialize()
        {
            _logger.Information("Initializing...");
            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);

            // A null address means none is recorded yet, so no rebuild happens. A different
            // address tears down, disposes and replaces the SDK, and updates _state.SDK.
            var address = _paymentSDK.DeviceInformation.GetValueOrDefault().Address;
            if (address != null && address != _requestedDeviceIP)
            {
                // IP has changed, need to reinitialize
                try
                {
                    _logger.Information("Tearing down SDK due to IP change...");
                    _paymentSDK.TearDown();
                    _paymentSDK.Dispose();
                    _paymentSDK = null;
                    // App data is deleted between Dispose and the new PaymentSdk. If teardown
                    // throws, the error is logged and rethrown so initialisation stops.
                    DeleteAppData();
                    _paymentSDK = new PaymentSdk();
                    _state.SDK = _paymentSDK;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error on TearDown");
                    throw;
                }
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);

            // A fresh or replaced SDK is Uninitialized. App data is cleared, any old listener
            // handle is freed before a new listener is pinned, then the SDK is initialised with
            // the client-mode settings.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Uninitialized)
            {
                DeleteAppData();
                var deviceInfo = ConfigureClientMode(_requestedDeviceIP);

                if (_listener != null)
                {
                    _listenerHandle.Free();
                    _listener = null;
                }
                _listener = new VerifoneP630Listener(_state, _logger);
                _listenerHandle = GCHandle.Alloc(_listener);

                _paymentSDK.InitializeFromValues(_listener, deviceInfo);
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);

            // Waits up to 15 s while Initializing, logging the state about once a second after the
            // spin phase.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Initializing)
            {
                _logger.Information("Connecting to device...");
                WaitWhile(
                    () => _paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Initializing,
                    timeout: TimeSpan.FromSeconds(15),
                    execWhile: () => { 
                        _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State); 
                        return true;                        
                    },
                    sleepMs: 1000
                );
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);

            // Login runs only when the device reports TmInitialized; any other state leaves the
            // SDK not logged in.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.TmInitialized)
            {
                Login();
            }
        }

        /// <summary>
        /// Logs in only from LoggedOut and starts a session only when none is open, then waits up
        /// to 15 s for SessionStarted. The transaction holds just this one payment.
        /// </summary>
        public void StartSession(Payment payment)
        {
            if (_paymentSDK.TransactionManager.State == TransactionManagerState.LoggedOut)
            {
                Login();
            }

            Transaction transaction = new Transaction
            {
                Payments = new List<Payment> { payment }
            };

            if (_paymentSDK.TransactionManager.State != TransactionManagerState.SessionStarted)
            {
                _paymentSDK.TransactionManager.StartSession(transaction);

                WaitWhile(
                   () => _paymentSDK.TransactionManager.State != TransactionManagerState.SessionStarted,
                   timeout: TimeSpan.FromSeconds(15)
                );
            }
        }

        const string DEVICE_ADDRESS_KEY = "DEVICE_ADDRESS_KEY";
        const string DEVICE_CONNECTION_TYPE_KEY = "DEVICE_CONNECTION_TYPE_KEY";
        const string DEVICE_PORT_KEY = "DEVICE_PORT_KEY";
        const string DEVICE_MERCHANT_ID_KEY = "DEVICE_MERCHANT_ID_KEY";

        private void ConnectToDevice()
        {
            Initialize();
        }

        /// <summary>
        /// Waits up to 300 s while the transaction manager is PreTransactionStarted, logging device
        /// and transaction state about every 2 s. A null TransactionManager makes the condition
        /// false and ends the wait at once.
        /// </summary>
        private void ValidateTransaction()
        {
            _logger.Information("ValidateTransaction.InitialTPAState=" + ((PaymentSdk)_paymentSDK).DeviceInformation.GetValueOrDefault().State.ToString());
            _logger.Information("ValidateTransaction.InitialTransactionState=" + _paymentSDK.TransactionManager?.State.ToString());

            WaitWhile(
                () => _paymentSDK.TransactionManager?.State == TransactionManagerState.PreTransactionStarted,
                timeout: TimeSpan.FromSeconds(300),
                execWhile: () => {
                    _logger.Information("ValidateTransaction.CurrentTPAState=" + ((PaymentSdk)_paymentSDK).DeviceInformation.GetValueOrDefault().State.ToString());
                    _logger.Information("ValidateTransaction.CurrentTransactionState=" + _paymentSDK.TransactionManager?.State.ToString());
                    return true;
                },
                sleepMs: 2000
            );

            _logger.Information("ValidateTransaction.FinalTPAState=" + ((PaymentSdk)_paymentSDK).DeviceInformation.GetValueOrDefault().State.ToString());
            _logger.Information("ValidateTransaction.TransactionState=" + _paymentSDK.TransactionManager?.State.ToString());
        }

        /// <summary>
        /// Zero throws; any other value, including a negative one, passes through as the total,
        /// with every other component zero.
        /// </summary>
        private AmountTotals GenerateAmounts(int cents)
        {
            if (cents == 0)
            {
                throw new InvalidOperationException("Invalid amount");
            }
            return new AmountTotals
            {
                Total = new VerifoneSdk.Decimal(2, cents),
                Tax = new VerifoneSdk.Decimal(0),
                Gratuity = new VerifoneSdk.Decimal(0),
                Fees = new VerifoneSdk.Decimal(0),
                Cashback = new VerifoneSdk.Decimal(0),
                Donation = new VerifoneSdk.Decimal(0),
            };
        }

        /// <summary>
        /// A null reference leaves AppSpecificData unset; Refund passes its reference here.
        /// </summary>
        private Payment GeneratePayment(AmountTotals amountTotals, string reference = null)
        {
            if (amountTotals == null)
            {
                throw new InvalidOperationException("Invalid amountTotals");
            }
            Payment payment = new Payment
            {
                RequestedAmounts = amountTotals,
            };
            if (reference != null)
            {
                payment.AppSpecificData = reference;
            }
            return payment;
        }
        public override void Purchase(int cents)
        {

            // The order matters: the device is initialised and logged in before StartSession, and
            // the session is open before StartPayment. The finally block ends the session even
            // when a step throws.
            try
            {
                ConnectToDevice();
                AmountTotals amounts = GenerateAmounts(cents);
                Payment payment = GeneratePayment(amounts);
                StartSession(payment);
                _paymentSDK.TransactionManager.StartPayment(payment);
                ValidateTransaction();
            }
            finally
            {
                EndSession();
            }
        }

        public override void Refund(string? reference, int returnAmountCents)
        {
            try
            {
                ConnectToDevice();
                AmountTotals amounts = GenerateAmounts(returnAmountCents);
                Payment payment = GeneratePayment(amounts, reference);
                StartSession(payment);
                // Follows the same sequence as Purchase, but calls ProcessRefund with the payment
                // carrying the reference.
                _paymentSDK.TransactionManager.ProcessRefund(payment);
                ValidateTransaction();
            }
            finally
            {
                EndSession();
            }
        }

        /// <summary>
        /// Only ends any open session.
        /// </summary>
        public void SupervisorMode()
        {
            EndSession();
        }

        public override bool Connect()
        {
            ConnectToDevice();
            // True only when the device reports TmInitialized after Initialize.
            return (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.TmInitialized);
        }

        public TPADetails Details()
        {
            TPADetails output = new TPADetails();
            // The SDK version comes from the PaymentSdk assembly, with a fixed fallback; the other
            // fields stay "-" unless the device reaches TmInitialized.
            var version = typeof(PaymentSdk).Assembly;
            output.SDK = version.GetName().Version?.ToString() ?? "PSDK 0.0.0.0";
            output.AppInformation = "-";
            output.SerialNumber = "-";
            output.ConnectionType = "-";
            // The ping check comes first, so an unreachable device returns without touching the
            // SDK. A device still Initializing or Connected is reported busy and not
            // re-initialised.
            try
            {
                // ✅ Validate IP first
                if (!ValidateDeviceIP(_requestedDeviceIP, 3000))
                {
                    output.State = "DEVICE UNREACHABLE";
                    return output;
                }

                if (_paymentSDK.DeviceInformation.HasValue)
                {
                    if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Initializing || _paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Connected)
                    {
                        output.State = "DEVICE BUSY";
                        return output;
                    }
                }
                ConnectToDevice();
                if (_paymentSDK != null)
                {
                    if (_paymentSDK.DeviceInformation.HasValue)
                    {
                        // Protocol, serial number and connection type are filled in only in
                        // TmInitialized; State is set to the SDK's state text either way.
                        PsdkDeviceInformation? info = _paymentSDK.DeviceInformation;
                        if (info.Value.State == PaymentDeviceState.TmInitialized)
                        {
                            output.AppInformation = info.Value.PaymentProtocol;
                            output.SerialNumber = info.Value.LogicalDeviceId;
                            output.ConnectionType = info.Value.ConnectionType;
                        }
                        output.State = info.Value.State.ToString();
                    }
                }
            }
            catch
            { output.State = "ERROR"; }
            // Also reached after any exception in the try, with State set to ERROR and the other
            // fields at their defaults.
            return output;
        }
        /// <summary>
        /// Returns true once Abort is called without throwing. Any exception from initialising or
        /// aborting gives false, and the session is ended in every case.
        /// </summary>
        public override bool Cancel()
        {
            try
            {
                ConnectToDevice();
                _paymentSDK.TransactionManager.Abort();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                EndSession();
            }
        }

        /// <summary>
        /// True only while the device is Initializing.
        /// </summary>
        private bool isDeviceActiveOrResetting()
        {
            return _paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.Initializing;
        }

        /// <summary>
        /// Logs the state and always returns true, matching the Func&lt;bool&gt; shape that
        /// WaitWhile's execWhile takes.
        /// </summary>
        private bool LogCurrentState()
        {
            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            return true;
        }
    }
}

/*
 * Drives a Verifone P630 terminal over TCP/IP through PaymentSdk, keeping one SDK instance in the
 * shared ITPAState so that later requests reuse it. Each public operation first runs Initialize.
 * Initialize rebuilds the SDK if the requested IP differs from the cached one, initializes it with
 * a listener when it is not connected, waits out the initializing state and logs in. Purchase and
 * Refund then open a transaction session and hand the payment to the SDK. They block in
 * ValidateTransaction until the listener locks this job's record, and a finally block calls
 * EndSession on every path. All waiting is done by WaitWhile, which polls the SDK's state enums
 * until a timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VerifoneSdk;
using Bravanor.TPAs.Commons;
using Bravanor.TPAs.Model;
using Serilog;
using Environment = System.Environment;
using Decimal = VerifoneSdk.Decimal;

namespace Bravanor.TPAs.Verifone
{
    public class TPAVerifoneP630 : BaseAPITPA
    {
        /// <summary>
        /// Comes from, or is stored into, _state.SDK, and is replaced in Initialize when the device
        /// address changes; every SDK call in this class goes through this field.
        /// </summary>
        private PaymentSdk _paymentSDK;
        private VerifoneP630Listener _listener;
        /// <summary>
        /// Holds the listener so it is not garbage-collected until Free is called; Initialize frees
        /// it before pinning a replacement listener.
        /// </summary>
        private GCHandle _listenerHandle;
        /// <summary>
        /// The address from the request; Initialize compares it with the SDK's cached address, and
        /// Details pings it.
        /// </summary>
        private string _requestedDeviceIP;

        public TPAVerifoneP630(TPARequestVerifoneP630 request, ITPAState state)
            : base(TPAModelEnum.VERIFONE_P630)
        {
            _state = state;
            _requestedDeviceIP = request.DeviceIP;

            // Reuse SDK instance stored in state (survives across requests)
            if (_state.SDK != null)
            {
                // The 'as' cast yields null if the stored object is not a PaymentSdk.
                _paymentSDK = _state.SDK as PaymentSdk;
                _logger.Information("## Reusing existing SDK instance...");
            }
            else
            {
                _logger.Information("## Creating new SDK instance...");
                _paymentSDK = new PaymentSdk();
                _state.SDK = _paymentSDK;
            }

            // GetValueOrDefault means a missing DeviceInformation logs the default state instead
            // of throwing.
            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
        }

        // -------------------- helpers --------------------

        private bool WaitWhile(Func<bool> condition, TimeSpan timeout, Func<bool> execWhile = null, int sleepMs = 50)
        {
            // Polls condition until it turns false, which returns true, or until timeout elapses,
            // which returns false. A condition that is already false returns true at once. The
            // timeout is checked only at the top of each pass, so a wait can overrun by one sleep
            // plus execWhile's run time. The return value of execWhile is ignored.
            var sw = Stopwatch.StartNew();
            var spinWait = new SpinWait();

            while (condition())
            {
                if (sw.Elapsed >= timeout)
                    return false;

                spinWait.SpinOnce();
                if (execWhile != null)
                    execWhile();

                // After the first few spins, SpinWait reports that the next spin would yield, and
                // from then on each pass also sleeps sleepMs. With Initialize's 1000 ms, that
                // gives about one state log per second.
                if (spinWait.NextSpinWillYield)
                    Thread.Sleep(sleepMs);
            }

            return true;
        }

        /// <summary>
        /// Configures the SDK for Client mode (TCP/IP) with P630 device.
        /// </summary>
        /// <param name="deviceIP">Device IP address.</param>
        /// <returns>Configuration dictionary for the SDK.</returns>
        private Dictionary<string, string> ConfigureClientMode(string deviceIP)
        {
            // Holds the device address and the "tcpip" connection type; Initialize passes this
            // dictionary to InitializeFromValues.
            var config = new Dictionary<string, string>
            {
                { "DEVICE_ADDRESS_KEY", deviceIP },
                { "DEVICE_CONNECTION_TYPE_KEY", "tcpip" }
            };

            return config;
        }

        /// <summary>
        /// Validates that a device IP is reachable before attempting connection.
        /// Input Parameters:
        ///   ipAddress - IP address string to ping
        ///   timeoutMs - Timeout in milliseconds for the ping request (default 3000)
        /// Return Value:
        ///   true if device responds to ping; false if unreachable or error
        /// Behavior:
        ///   - Sends ICMP ping to device IP
        ///   - Logs success with RTT or failure with status code
        ///   - Catches exceptions and logs error details
        /// Callers: Details method
        /// </summary>
        private bool ValidateDeviceIP(string ipAddress, int timeoutMs = 3000)
        {
            try
            {
                _logger.Information("Validating device IP: {IP}", ipAddress);

                using (var ping = new Ping())
                {
                    // Any exception, such as one from a null or malformed address, falls into the
                    // catch below and counts as unreachable.
                    var reply = ping.Send(ipAddress, timeoutMs);
                    if (reply.Status == IPStatus.Success)
                    {
                        _logger.Information("Device IP {IP} is reachable (RTT: {RoundtripTime}ms)", 
                            ipAddress, reply.RoundtripTime);
                        return true;
                    }
                    else
                    {
                        _logger.Warning("Device IP {IP} ping failed with status: {Status}", 
                            ipAddress, reply.Status);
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

        // -------------------- logon/logoff --------------------

        public void Login()
        {
            // Uses fixed credentials with shift number "1". Login counts as done once the manager
            // reaches reloginPerformed, waited for up to 15 s; the method returns whether or not
            // that state was reached.
            LoginCredentials credentials = LoginCredentials.Create();
            credentials.UserId = "<USER_ID>";
            credentials.Password = "<PASSWORD>";
            credentials.ShiftNumber = "1";

            _paymentSDK.TransactionManager.LoginWithCredentials(credentials);

            WaitWhile(() => _paymentSDK.TransactionManager.State != TransactionManagerState.reloginPerformed,
                      TimeSpan.FromSeconds(15));
        }

        public void Logout()
        {
            // Only a manager in reloginPerformed is logged out; after Logout, the method waits up
            // to 15 s for the manager to leave that state.
            if (_paymentSDK.TransactionManager.State != TransactionManagerState.reloginPerformed)
            {
                return;
            }

            _paymentSDK.TransactionManager.Logout();

            WaitWhile(() => _paymentSDK.TransactionManager.State == TransactionManagerState.reloginPerformed,
                      TimeSpan.FromSeconds(15));
        }

        // -------------------- session & transactions --------------------

        public void EndSession()
        {
            // requestingSecurityToken is the state StartSession waits for, so only an open session
            // is ended. In any other state this is a no-op, which is why the finally blocks can
            // call it unconditionally.
            if (_paymentSDK.TransactionManager.State != TransactionManagerState.requestingSecurityToken)
            {
                return;
            }

            _paymentSDK.TransactionManager.EndSession();

            WaitWhile(() => _paymentSDK.TransactionManager.State == TransactionManagerState.requestingSecurityToken,
                      TimeSpan.FromSeconds(15));
        }

        public void DeleteAppData()
        {
            _logger.Information("Clearing app data...");
            try
            {
                // Removes this folder under LocalApplicationData, with all its contents, before a
                // fresh initialization. Errors are logged by message only and swallowed, so
                // Initialize carries on.
                string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MivoVel");
                if (Directory.Exists(appData))
                {
                    Directory.Delete(appData, true);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        public void Initialize()
        {
            _logger.Information("Initializing...");
            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);

            // If the cached connection points at a different channel (different
            // serial/IP) than the one requested, tear down before re-creating.
            string prevAddress = _paymentSDK.DeviceInformation.GetValueOrDefault().Address;
            // A null address means nothing is cached yet, and teardown is skipped. When the cached
            // address differs from the requested one, the old SDK is torn down and disposed, its
            // data folder is removed, and a new instance is stored in _state for later requests.
            if (prevAddress != null && prevAddress != _requestedDeviceIP)
            {
                try
                {
                    _logger.Information("Tearing down SDK due to IP change...");
                    _paymentSDK.TearDown();
                    _paymentSDK.Dispose();
                    _paymentSDK = null;
                    DeleteAppData();
                    _paymentSDK = new PaymentSdk();
                    _state.SDK = _paymentSDK;
                }
                catch (Exception e)
                {
                    // If any step throws, the error is logged and rethrown so initialisation stops.
                    _logger.Error(e, "Error on TearDown");
                    throw;
                }
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            // Only a not-connected SDK is initialized; a connected or busy one is left alone, so
            // the repeated calls from each public method do not restart the device link.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.notConnected)
            {
                DeleteAppData();

                Dictionary<string, string> config = ConfigureClientMode(_requestedDeviceIP);

                // The previous listener's handle is freed before a new listener is pinned, so no
                // more than one handle is held at a time.
                if (_listener != null)
                {
                    _listenerHandle.Free();
                    _listener = null;
                }

                _listener = new VerifoneP630Listener(_state, _logger);
                _listenerHandle = GCHandle.Alloc(_listener);

                _paymentSDK.InitializeFromValues(_listener, config);
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            // Blocks for up to 15 s while the SDK connects, logging the state about once a second;
            // the state is read again afterwards.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.initializing)
            {
                _logger.Information("Connecting to device...");
                WaitWhile(() => _paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.initializing,
                          TimeSpan.FromSeconds(15), () =>
                          {
                              _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
                              return true;
                          }, 1000);
            }

            _logger.Information("CurrentState = {State}", _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            // Login runs only when the device is connected. Any other final state ends Initialize
            // without an error, and Connect reports that state through its return value.
            if (_paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.connected)
            {
                Login();
            }
        }

        /// <summary>
        /// Start a transaction session so we can add a payment at an next step
        /// </summary>
        /// <param name="payment">The payment that will start the session</param>
        public void StartSession(Payment payment)
        {
            // Logs in when needed, then opens a session around a one-payment transaction.
            if (_paymentSDK.TransactionManager.State == TransactionManagerState.notLoggedIn)
            {
                Login();
            }

            var transaction = new Transaction
            {
                Payments = new List<Payment> { payment }
            };
            // requestingSecurityToken is treated as an open session. A second call before
            // EndSession keeps that session instead of starting another; otherwise the method
            // waits up to 15 s for that state.
            if (_paymentSDK.TransactionManager.State != TransactionManagerState.requestingSecurityToken)
            {
                _paymentSDK.TransactionManager.StartSession(transaction);
                WaitWhile(() => _paymentSDK.TransactionManager.State != TransactionManagerState.requestingSecurityToken,
                          TimeSpan.FromSeconds(15));
            }
        }

        private void ConnectToDevice()
        {
            // Every public entry point goes through here, so each request re-checks the address,
            // the connection and the login.
            Initialize();
        }

        private void ValidateTransaction()
        {
            _logger.Information("ValidateTransaction.InitialTPAState=" + _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            // With the null-conditional operator, a missing TransactionManager logs an empty value
            // instead of throwing.
            _logger.Information("ValidateTransaction.InitialTransactionState=" + _paymentSDK.TransactionManager?.State);
            // Waits until the listener has reported the outcome of the payment or refund that
            // StartPayment or ProcessRefund began: Success or Failure locks this job's record. The
            // limit is 300 s, with a log line every 2 s. The outcome itself is not read here.
            WaitWhile(() => TPAResponseTransaction.Responses!.Find(s => s.Id == _state.Id)?.IsLocked != true
              , TimeSpan.FromSeconds(300)
              , () =>
              {
                  _logger.Information("ValidateTransaction.CurrentTPAState=" + _paymentSDK.DeviceInformation.GetValueOrDefault().State);
                  _logger.Information("ValidateTransaction.CurrentTransactionState=" + _paymentSDK.TransactionManager?.State);
                  return true;
              }, 2000);
            _logger.Information("ValidateTransaction.FinalTPAState=" + _paymentSDK.DeviceInformation.GetValueOrDefault().State);
            _logger.Information("ValidateTransaction.TransactionState=" + _paymentSDK.TransactionManager?.State);
        }

        private AmountTotals GenerateAmounts(int cents)
        {
            // Only zero is rejected, and negative counts pass through. The cent count goes into
            // the total together with 2, and every other amount part is zero.
            if (cents == 0)
            {
                throw new InvalidOperationException("Invalid amount");
            }
            var amountTotals = new AmountTotals
            {
                Total = new Decimal(2, cents),
                Tax = new Decimal(0),
                Gratuity = new Decimal(0),
                Fees = new Decimal(0),
                Cashback = new Decimal(0),
                Donation = new Decimal(0)
            };

            return amountTotals;
        }

        private Payment GeneratePayment(AmountTotals amountTotals, string reference = null)
        {
            // Null totals throw. A reference, which only Refund passes, is carried in
            // AppSpecificData; otherwise the payment holds just the requested amounts.
            if (amountTotals is null)
            {
                throw new InvalidOperationException("Invalid amountTotals");
            }

            var payment = new Payment
            {
                RequestedAmounts = amountTotals
            };

            if (reference != null)
            {
                payment.AppSpecificData = reference;
            }

            return payment;
        }

        // -------------------- public API --------------------

        public override async Task Purchase(int cents)
        {
            try
            {
                // The order matters: the session must be open before StartPayment, and
                // ValidateTransaction holds the call until the outcome is reported. The finally
                // block ends the session even when a step throws, including the zero-amount check.
                ConnectToDevice();

                AmountTotals amountTotals = GenerateAmounts(cents);
                Payment payment = GeneratePayment(amountTotals);

                StartSession(payment);

                _paymentSDK.TransactionManager.StartPayment(payment);

                ValidateTransaction();
            }
            finally
            {
                EndSession();
            }
        }

        public override async Task Refund(string reference, int returnAmountCents)
        {
            try
            {
                // Follows the same path as Purchase, except that the original reference travels in
                // AppSpecificData and ProcessRefund replaces StartPayment.
                ConnectToDevice();

                AmountTotals amountTotals = GenerateAmounts(returnAmountCents);
                Payment payment = GeneratePayment(amountTotals, reference);

                StartSession(payment);

                _paymentSDK.TransactionManager.ProcessRefund(payment);

                ValidateTransaction();
            }
            finally
            {
                EndSession();
            }
        }

        public override async Task SupervisorMode()
        {
            // Does nothing on the device beyond closing an open session, then reports success with
            // "SUPERVISOR" straight away.
            EndSession();
            _state.Success("SUPERVISOR");
        }

        /// <summary>
        /// Connect to device and establish communication.
        /// For P630 with Client mode, this connects to the P630's TCP/IP server.
        /// </summary>
        public override async Task<bool> Connect()
        {
            ConnectToDevice();
            // True only if Initialize leaves the SDK connected; an initialization that times out
            // shows up here as false, while exceptions propagate.
            return _paymentSDK.DeviceInformation.GetValueOrDefault().State == PaymentDeviceState.connected;
        }

        /// <summary>
        /// Gets device and SDK information for diagnostics.
        /// Returns "DEVICE UNREACHABLE" state if device IP is not responding to ping.
        /// </summary>
        public TPADetails Details()
        {
            TPADetails details = new TPADetails();
            var assemblyPaymentSdk = typeof(PaymentSdk).Assembly;
            details.SDK = assemblyPaymentSdk.GetName().Version?.ToString() ?? "PSDK 0.0.0.0";
            details.AppInformation = "-";
            details.SerialNumber = "-";
            details.ConnectionType = "-";

            // A failed ping returns before the SDK is touched, so an unreachable device never
            // triggers initialization.
            try
            {
                // Validate device IP is reachable before attempting to create SDK
                if (!ValidateDeviceIP(_requestedDeviceIP, 3000))
                {
                    details.State = "DEVICE UNREACHABLE";
                    return details;
                }

                // Avoid re-initialising while a transaction is in flight.
                if (_paymentSDK.DeviceInformation != null)
                {
                    // Either state returns "DEVICE BUSY" early, with the other fields left at
                    // their defaults.
                    if (_paymentSDK.DeviceInformation.Value.State == PaymentDeviceState.initializing ||
                        _paymentSDK.DeviceInformation.Value.State == PaymentDeviceState.processing)
                    {
                        details.State = "DEVICE BUSY";
                        return details;
                    }
                }

                ConnectToDevice();

                if (_paymentSDK != null)
                {
                    if (_paymentSDK.DeviceInformation != null)
                    {
                        var deviceState = _paymentSDK.DeviceInformation.Value;
                        // The device fields are filled only when connected, but the state name is
                        // reported for any state, for example after a failed initialization.
                        if (deviceState.State == PaymentDeviceState.connected)
                        {
                            details.AppInformation = deviceState.PaymentProtocol;
                            details.SerialNumber = deviceState.LogicalDeviceId;
                            details.ConnectionType = deviceState.ConnectionType;
                        }

                        details.State = deviceState.State.ToString();
                    }
                }
            }
            catch
            {
                // Any exception, including one thrown by Initialize, becomes "ERROR", and fields
                // already set are kept.
                details.State = "ERROR";
            }

            return details;
        }

        /// <summary>
        /// Abort current operation. Signals the device/SDK to stop at any step
        /// of an ongoing payment or session.
        /// </summary>
        public override async Task<bool> Cancel()
        {
            try
            {
                // Make sure SDK is initialized, so that we can issue an abort
                // against the existing SDK/device session.
                ConnectToDevice();

                // A true result means only that no exception was thrown. The EndSession in the
                // finally block then closes any session left open.
                _paymentSDK.TransactionManager.Abort();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Mirror the other transaction paths so we tidy up the session.
                EndSession();
            }
        }
    }
}

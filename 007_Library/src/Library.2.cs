/*
 * Wraps a SmartCashDrawer instance behind COM-callable methods that report progress through a
 * caller-supplied log callback. Most of them return 0 on success and -1 on failure. Initialize
 * must run first: it stores both callbacks and creates the drawer object. Connect then opens the
 * serial link and subscribes ProcessAlratorData to the drawer's data event. Each device operation
 * checks that the instance exists and that IsCashDrawerConnected reports 1 before forwarding its
 * arguments, and it turns any exception into a log line plus a failure value. Incoming device data
 * is echoed to the message callback, and for DIS records two amounts are also logged.
 */
using System;
using System.Runtime.InteropServices;
using SolteNor;

namespace Library
{
    public class Library : ILibrary
    {
        /// <summary>
        /// Receives each raw data string from the drawer; when null, records are only parsed and
        /// not forwarded.
        /// </summary>
        private MessageHandler _messageHandler;
        /// <summary>
        /// Receives every status and error line produced by Log; when null, logging is silenced and
        /// results are unaffected.
        /// </summary>
        private MessageHandler _logHandler;
        /// <summary>
        /// Created by Initialize and set to null by Finalize; each operation treats null as not
        /// initialized and returns its failure value.
        /// </summary>
        private SmartCashDrawer _alraTor;

        /// <summary>
        /// The null-conditional invoke lets the class run before Initialize, or when the caller
        /// passed no log callback.
        /// </summary>
        private void Log(string message)
        {
            _logHandler?.Invoke(message);
        }

        /// <summary>
        /// Runs on the drawer's AlratorDataReady event once Connect has subscribed it, and forwards
        /// the raw record before any parsing takes place.
        /// </summary>
        private void ProcessAlratorData(object sender, string data) 
        {
            _messageHandler?.Invoke(data);
            
            // Records are colon-separated, with the record type in the first field.
            string[] tokens = data.Split(':');
            if (tokens[0]=="DIS") 
            {
                // Fields 10 and 11 hold amounts in hundredths, and zero values are not logged. For
                // example, "1250" is divided by 100 to give 12.50 and is logged as "Discrepancy:
                // 12.50". With the #.00 format, a value of 50 gives ".50", without a leading zero.
                if (Convert.ToInt32(tokens[10])!=0) { Log("Discrepancy: " + string.Format("{0:#.00}", Convert.ToDecimal(tokens[10])/100)); }
                if (Convert.ToInt32(tokens[11])!=0) { Log("Till Total: " + string.Format("{0:#.00}", Convert.ToDecimal(tokens[11])/100)); }
            }
        }

        /// <summary>
        /// Stores both callbacks before creating the drawer, so the success or failure line can
        /// reach the log callback. A constructor exception returns -1, and the callbacks stay
        /// stored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Initialize([MarshalAs(UnmanagedType.FunctionPtr)] MessageHandler logHandler, [MarshalAs(UnmanagedType.FunctionPtr)] MessageHandler messageHandler)
        {
            try
            {
                _logHandler = logHandler;
                _messageHandler = messageHandler;
                _alraTor = new SmartCashDrawer(false);
                Log("AlraTor DLL initialized");
            }
            catch (Exception ex)
            {
                Log($"Error initializing AlraTor DLL: {ex.Message}");
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The return code of Disconnect is ignored, so Finalize returns 0 even when the instance
        /// was never created; only an exception returns -1. Dropping the reference afterwards makes
        /// later calls fail their null check until Initialize runs again.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Finalize()
        {
            try
            {
                Disconnect();
                _alraTor = null;
                Log("AlraTor DLL finalized");
            }
            catch (Exception ex)
            {
                Log($"Error finalizing AlraTor DLL: {ex.Message}");
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 without reconnecting when the drawer already reports connected, so repeated
        /// calls have no further effect. Success is judged by reading IsCashDrawerConnected again
        /// after Serial_Connect, not by anything Serial_Connect returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Connect()
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() == 1)
                {
                    Log("AlraTor is already connected.");
                    return 0; // Success
                }

                Log("Connecting to AlraTor...");
                _alraTor.Serial_Connect("");

                if (_alraTor.IsCashDrawerConnected() == 1)
                {
                    // Subscribing only after a confirmed connection keeps failed attempts from
                    // leaving a handler attached. Disconnect never unsubscribes, so the handler is
                    // removed first: a reconnect keeps one subscription.
                    _alraTor.AlratorDataReady -= ProcessAlratorData;
                    _alraTor.AlratorDataReady += ProcessAlratorData; 
                    Log("Connected to AlraTor successfully.");
                }
                else
                {
                    Log("Failed to connect to AlraTor.");
                    return -1; // Connection failed
                }
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error connecting to AlraTor: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Treats any connection status other than 1 as already disconnected and returns 0 in that
        /// case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Disconnect()
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is already disconnected.");
                    return 0; // Success
                }

                _alraTor.Serial_Disconnect();
                Log("Disconnected from AlraTor successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error disconnecting from AlraTor: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// HardReset, TopUp, PickUp and Calibrate work the same way. Each requires an initialized
        /// and connected drawer, passes the receipt and cashier numbers through unchanged, and
        /// returns 0 once the drawer call returns without throwing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Reset([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }
                _alraTor.DoReset(ReceiptNr, CashierNr);
                Log($"AlraTor reset successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error resetting AlraTor: {ex.Message}");
                return -1;
            }
        }

        [return: MarshalAs(UnmanagedType.I4)]
        public int HardReset([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }
                _alraTor.DoHardReset(ReceiptNr, CashierNr);
                Log($"AlraTor hard-reset successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error hard-resetting AlraTor: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Amount and Change arrive as wide strings and are passed to DoSale without parsing; they
        /// also appear verbatim in the success log line.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Sale([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr, [MarshalAs(UnmanagedType.LPWStr)] string Amount, [MarshalAs(UnmanagedType.LPWStr)] string Change)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }
                _alraTor.DoSale(ReceiptNr, CashierNr, Amount, Change);
                Log($"Sale processed: Amount = {Amount}, Change = {Change}");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error processing sale on AlraTor: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Failure is signalled by an empty string rather than -1, because the return type is a
        /// string instead of a status code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public string GetTillCount()
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return "";
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return "";
                }

                var result = _alraTor.CurrentTillCount();
                // Joins the elements of the drawer's till count with colons; for example, elements
                // 5, 0 and 12 become "5:0:12".
                var count = String.Join(":", result);
                Log("Retrieved till count successfully.");
                return count;
            }
            catch (Exception ex)
            {
                Log($"Error getting till count from AlraTor: {ex.Message}");
                return "";
            }
        }

        [return: MarshalAs(UnmanagedType.I4)]
        public int TopUp([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }

                _alraTor.DoTopup(ReceiptNr, CashierNr);
                Log($"TopUp request executed successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error processing deposit on AlraTor: {ex.Message}");
                return -1;
            }
        }

        [return: MarshalAs(UnmanagedType.I4)]
        public int PickUp([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }

                _alraTor.DoPickup(ReceiptNr, CashierNr);
                Log($"PickUp request executed successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error processing withdraw on AlraTor: {ex.Message}");
                return -1;
            }
        }

        [return: MarshalAs(UnmanagedType.I4)]
        public int Calibrate([MarshalAs(UnmanagedType.I4)] int ReceiptNr, [MarshalAs(UnmanagedType.I4)] int CashierNr)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }

                _alraTor.DoCalibrate(ReceiptNr, CashierNr);
                Log($"Calibrate request executed successfully.");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"Error processing calibrate on AlraTor: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Unlike the other operations, a valid key returns the drawer's own ConfirmKey0 or
        /// ConfirmKey1 result rather than 0, and no success line is logged. Key numbers other than
        /// 0 and 1 return -1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int ConfirmKey([MarshalAs(UnmanagedType.I4)] int KeyNumber)
        {
            try
            {
                if (_alraTor == null)
                {
                    Log("AlraTor instance is not initialized.");
                    return -1;
                }

                if (_alraTor.IsCashDrawerConnected() != 1)
                {
                    Log("AlraTor is not connected.");
                    return -1;
                }

                if (KeyNumber == 0) return _alraTor.ConfirmKey0();
                else if (KeyNumber == 1) return _alraTor.ConfirmKey1();
                else
                {
                    Log("Invalid KeyNumber. Only 0 or 1 is supported.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Log($"Error processing ConfirmKey on AlraTor: {ex.Message}");
                return -1;
            }
        }
    }
}

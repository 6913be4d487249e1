/*
 * Wraps a cash drawer device in a facade whose transaction methods return 1 or -1 and whose query
 * methods read cached status. Most commands are text framed by AFMSMTILL and AFMEND and placed on
 * MessageQueues.Device, the queue Ethernet_Connect gives Tcp as its send queue. Replies arrive
 * through MessageParser.DataReady into PosDataReady, which republishes them on AlratorDataReady.
 * Status is read from the static DeviceStatus, DeviceConfiguration and NoteDepositorStatus
 * classes. A connect method must run first to attach PosDataReady and queue the start-up commands,
 * and the disconnect methods detach it and purge the queues.
 */
using SolteNor.Helpers;
using SolteNor.Comms;
using SolteNor.Objects;

using System.Diagnostics;
using System.Reflection;
using Timer = System.Timers.Timer;


namespace SolteNor
{
    public class SmartCashDrawer
    {

        /// <summary>
        /// Each value is cast to int and stored in DeviceStatus.DataInterfaceType, so Serial is 0
        /// and Ethernet is 1. GetAlratorReadyForUse compares against the Serial value to decide
        /// whether to queue the serial handshake setting.
        /// </summary>
        internal enum ConnectionTypes
        {
            Serial,
            Ethernet,
            Bluetooth
        }

        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Static, so every instance shares it and the last constructor to run sets it.
        /// PosDataReady reads it to decide whether to raise a second, stripped copy of a message.
        /// </summary>
        internal static bool ServerMode { get; set; }


        /// <summary>
        /// Raised by PosDataReady with a null sender. The string is the device message, either raw
        /// or with head and tail removed.
        /// </summary>
        public EventHandler<string>? AlratorDataReady;
        /// <summary>
        /// Raised by ConnectionError with a null sender and null arguments.
        /// Ethernet_FindCashDrawers also adds its current handlers to Tcp's error event.
        /// </summary>
        internal EventHandler? DeviceCommsError;

        /// <summary>
        /// Receives each Logging.LogEvent message, relayed through InvokeNewLogEvent, which the
        /// constructor attaches.
        /// </summary>
        public EventHandler<string>? NewLogEvent;

        /// <summary>
        /// Read from AppConfig on every access, so these reflect whatever the constructor loaded.
        /// </summary>
        public string server_ip { get { return AppConfig.server_ip; } }
        public int server_port { get { return AppConfig.server_port; } }

        /// <summary>
        /// Each call to Ethernet_FindCashDrawers or Ethernet_Connect replaces this with a new
        /// instance, and Ethernet_Disconnect uses whichever was created last.
        /// </summary>
        private Tcp? tcp;
        private Comms.Udp? udp;
        /// <summary>
        /// Created by the first ConnectDataminer that finds valid settings and reused afterwards.
        /// ConnectionLostShutEverythingDown disconnects it but keeps the instance.
        /// </summary>
        private Dataminer? _dataminer = null;
        /// <summary>
        /// Port used by Ethernet_Connect when the caller passes none.
        /// </summary>
        private const int DEFAULT_ETHERNET_INTEGRATED_PORT = 8086;

        public SmartCashDrawer(bool server_mode = false)
        {
            ServerMode = server_mode;
            AppConfig.Load();          
            Logging.Initialise();

            // Removing a handler that is not attached does nothing, so this only makes sure
            // PosDataReady starts detached. The connect methods attach it once a link is made.
            MessageParser.DataReady -= PosDataReady;
            Logging.LogEvent += InvokeNewLogEvent;

            Logging.Write("=========================");
            // The version is the file version of the executing assembly's file on disk.
            Logging.Write("soltenor " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            Logging.Write("=========================");
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected. It detaches PosDataReady,
        /// disconnects the dataminer and purges the queues, but it does not close the serial or TCP
        /// link itself.
        /// </summary>
        ~SmartCashDrawer()
        {
            ConnectionLostShutEverythingDown();
        }

        /// <summary>
        /// The start-up commands are queued synchronously, because GetAlratorReadyForUse runs
        /// before the first await. The method then waits three seconds. Serial_Connect blocks on
        /// the returned task, while Ethernet_Connect does not await it, so there the delay runs in
        /// the background. Exceptions are logged, not thrown.
        /// </summary>
        private async Task GetDeviceDetails()
        {
            try
            {
                GetAlratorReadyForUse();
                await Task.Delay(3000);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }

        }

        /// <summary>
        /// Connects only when an IP address is set and the port is positive. Otherwise it logs an
        /// error and leaves any existing connection as it is. Repeated calls reuse the same
        /// Dataminer and call Connect on it again.
        /// </summary>
        private void ConnectDataminer()
        {
            if (AppConfig.dataminer_ip != "" && AppConfig.dataminer_port > 0 )
            {
                if (_dataminer == null)
                    _dataminer = new Dataminer();
                _dataminer.Connect(AppConfig.dataminer_ip, AppConfig.dataminer_port);
            }
            else
                Logging.Error("quadanor is enabled but an IP address or port has not been set");
        }

        /// <summary>
        /// Initialises QuadaNor only when both the API key and the URL are non-empty. Otherwise it
        /// does nothing and logs nothing.
        /// </summary>
        private void UseQuadanorDirect()
        {
            if (AppConfig.quadanor_apikey != "" && AppConfig.quadanor_url != "")
                QuadaNor.InitialiseQuadanor(AppConfig.quadanor_apikey, AppConfig.quadanor_url, AppConfig.quadanor_scheme, AppConfig.quadanor_port);
        }

        /// <summary>
        /// The steps run in order inside one try block, so if the dataminer's Disconnect throws,
        /// none of the four queues is purged and the exception is only logged.
        /// </summary>
        private void ConnectionLostShutEverythingDown()
        {
            try
            {
                MessageParser.DataReady -= PosDataReady;

                if (_dataminer != null)
                {
                    _dataminer!.Disconnect();
                }
                MessageQueues.PurgeQueue(MessageQueues.QuadaNor);
                MessageQueues.PurgeQueue(MessageQueues.Pos);
                MessageQueues.PurgeQueue(MessageQueues.Device);
                MessageQueues.PurgeQueue(MessageQueues.Dataminer);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        /// <summary>
        /// Handlers cannot tell from the null arguments which link failed.
        /// </summary>
        internal void ConnectionError()
        {
            DeviceCommsError?.Invoke(null, null); 
        }


        /// <summary>
        /// The two filters are checked independently. In server mode a message containing DIS:,
        /// TIL:, PRM, T:A:;: or SRZ: matches both, so AlratorDataReady fires twice: first with the
        /// raw message, then with head and tail removed. Outside server mode only the first filter
        /// applies and messages go out raw. Contains matches the code anywhere in the string, not
        /// only at the start.
        /// </summary>
        private void PosDataReady(object? sender, string device_message)
        {
            // A message that matches neither this filter nor the server-mode one below is dropped
            // here without being raised.
            if (
                    device_message.Contains("DIS:") || device_message.Contains("TCH:") || device_message.Contains("TCL:") || device_message.Contains("TIL:")
                    || device_message.Contains("MVT:") || device_message.Contains("PRM") || device_message.Contains("T:A:;:") || device_message.Contains(":A:5:5") || device_message.Contains("SRZ:") 
                )

            {
                AlratorDataReady?.Invoke(null, device_message);
            }

            if (
                ServerMode && (device_message.Contains("CUP:") || device_message.Contains("PRM") || device_message.Contains("TIL:") || device_message.Contains("DIS:")
                               || device_message.Contains("FWT:") || device_message.Contains("STA:")|| device_message.Contains("INF:")|| device_message.Contains("CUP:") || device_message.Contains("T:A:H:") || device_message.Contains("T:A:;:") || device_message.Contains("SRZ:"))
                )
            {
                AlratorDataReady?.Invoke(null, MessageParser.RemoveHeadAndTail(device_message));
            }
        }

        /// <summary>
        /// Relays each log line to NewLogEvent and keeps the original sender.
        /// </summary>
        private void InvokeNewLogEvent(object? sender, string message)
        {
            NewLogEvent?.Invoke(sender, message);
        }


        #region Device Information Functions 

        /// <summary>
        /// These getters return cached values from the static status classes without asking the
        /// device, so each value is only as fresh as the last update made outside this class. A
        /// connected device reads 1, which is the same test every command method uses.
        /// </summary>
        public int IsCashDrawerConnected() { return DeviceStatus.IsConnected; }
        public int IsCashDrawerOpen() { return DeviceStatus.IsOpen; }
        public int IsCashDrawerWeighing() { return DeviceStatus.IsWeighing;  }
        public int[] CurrentTillCount() { return DeviceStatus.TillCounts; }
        public int CurrentTillValueInPence() { return DeviceStatus.TillValueInPence; }
        public int LastDiscrepancyValueInPence() { return DeviceStatus.DiscrepancyValueInPence; }

        /// <summary>
        /// Posts the information request, blocks the calling thread for 500 ms, then returns
        /// whatever DeviceConfiguration.FirmwareVersion holds. If no reply has updated it by then,
        /// the earlier value is returned.
        /// </summary>
        public string CurrentFirmwareVersion()
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GIN:AFMEND");
            Thread.Sleep(500);
            return DeviceConfiguration.FirmwareVersion; 
        }

        /// <summary>
        /// Uses the same request, wait and read pattern as CurrentFirmwareVersion, with
        /// GetSTCfilename's request, and returns DeviceConfiguration.STCfile after 500 ms.
        /// </summary>
        public string CurrentSTCFile()
        {
            GetSTCfilename();
            Thread.Sleep(500);
            return DeviceConfiguration.STCfile; 
        }

        /// <summary>
        /// Requests cup weights and returns the cached array after 500 ms. GetAlratorReadyForUse
        /// also sends this request at start-up.
        /// </summary>
        public int[] CupWeights()
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GCW:AFMEND");
            Thread.Sleep(500);
            return DeviceStatus.CupWeights;
        }

        /// <summary>
        /// Requests the factored weights and returns the cached array after 500 ms, which may still
        /// be the previous one.
        /// </summary>
        public double[] CalibrationWeights()
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GFW:AFMEND");
            Thread.Sleep(500);
            return DeviceStatus.FactoredWeights;
        }




        /// <summary>
        /// Fixed name, not read from the device.
        /// </summary>
        public string DeviceName() { return "alrator"; }

        public string TillCurrency() { return DeviceConfiguration.Currency; }
        public int TillNumber() { return DeviceConfiguration.TillNumber; }
        public string TillLanguage() { return DeviceConfiguration.Language; }
        public int Active_Compartments() { return DeviceConfiguration.ActiveCompartments; }
        public int Active_Coin_Compartments() { return DeviceConfiguration.ActiveCoinCompartments; }
        public int Active_Note_Compartments() { return DeviceConfiguration.ActiveNoteCompartments; }
        public string[] Denom_Shortnames() { return DeviceConfiguration.Denom_Shortnames; }
        public int[] Denom_PenceValues() { return DeviceConfiguration.Denom_PenceValues; }
        public string MacAddress() { return DeviceConfiguration.MACaddress; }

        /// <summary>
        /// Both values come from NoteDepositorStatus, which this class never writes.
        /// </summary>
        public int[] NoteDepositorCount() { return NoteDepositorStatus.CurrentCount; }
        public int NoteDepositorValueInPence() { return NoteDepositorStatus.CurrentValue; }

        /// <summary>
        /// Queues two commands back to back with no connection check and returns 0 in every case.
        /// </summary>
        public int ExportInternalLogging()
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:5:5:A:AFMEND");
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:5:5:B:AFMEND");
                 
            return 0;
        }

        #endregion

        #region Data Transmission Queue Manager Setions

        //Checks if a message has been passed in from the POS side
        public string GetPosMessage()
        {
            // Starts empty, so a null Pos queue, an empty one, or an exception while reading all
            // return an empty string.
            string message = "";
            try
            {
                // Reads at most one message per call, so a backlog of three messages takes three
                // calls to drain.
                if ((MessageQueues.Pos != null) && (MessageQueues.Pos.Count > 0))
                    message = MessageQueues.ReadQueueMessage(MessageQueues.Pos);
                else
                    message = "";
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return message;
        }

        #endregion

        #region Device Command Functions

        //Issues a reset command to the device. This will restart the device
        public int DoReset(int receipt_number,int cashier_number)
        {
            try
            {
                Logging.Write("DoReset() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString());
                if (DeviceStatus.IsConnected == 1)
                {
                    // OpenDrawer's result is not checked, so the command is queued even if the
                    // drawer did not report open within its wait.
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("RZ",receipt_number,cashier_number, "0","0");
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return -1;
        }

        //Starts a sale on the device with the specified value
        /// <summary>
        /// Start a sale on the device with the specified value
        /// </summary>
        /// <param name="receipt_number"/>
        /// <param name="cashier_number"/>
        /// <param name="cash_value_in_pence"/>
        /// <param name="change_value_in_pence"/>
        /// <returns>returns 1 (success) or -1 (failure)</returns>
        /// <remarks>value is declared in pence. ie £10,00 is 1000 </remarks>
        public int DoSale(int receipt_number, int cashier_number, string cash_value_in_pence, string change_value_in_pence)
        {
            try
            {
                Logging.Write("DoSale() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString() + "cash sale value in pence " + cash_value_in_pence + "change value in pence " + change_value_in_pence);
                if (DeviceStatus.IsConnected == 1)
                {
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("SA", receipt_number, cashier_number, cash_value_in_pence, change_value_in_pence);
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        //Starts a sale refund on the device with the specified value
        /// <summary>
        ///  Start a refund on the device with the specified value 
        /// </summary>
        /// <param name="receipt_number"/>
        /// <param name="cashier_number"/>
        /// <param name="refund_value_in_pence"/>
        /// <returns>returns 1 (success) or -1 (failure)</returns>
        /// <remarks>value is declared in pence. ie £10,00 is 1000</remarks>
        public int DoRefund(int receipt_number, int cashier_number, int refund_value_in_pence)
        {
            try
            {
                Logging.Write("DeRefund() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString() + "refund value in pence " + refund_value_in_pence.ToString());
                if (DeviceStatus.IsConnected == 1)
                {
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("SA", receipt_number, cashier_number, "-" + refund_value_in_pence.ToString(), "0");
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Initiate a topup command
        /// </summary>
        /// <param name="receipt_number"></param>
        /// <param name="cashier_number"></param>
        /// <returns></returns>
        public int DoTopup(int receipt_number, int cashier_number)
        {
            try
            {
                Logging.Write("DoTopup() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString());
                if (DeviceStatus.IsConnected == 1)
                {
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("CH", receipt_number, cashier_number, "0", "0");
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Initiate a pickup command
        /// </summary>
        /// <param name="receipt_number"></param>
        /// <param name="cashier_number"></param>
        /// <returns></returns>
        public int DoPickup(int receipt_number, int cashier_number)
        {
            try
            {
                Logging.Write("DoPickup() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString());
                if (DeviceStatus.IsConnected == 1)

                {
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("CL", receipt_number, cashier_number, "0", "0");
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Hard reset on the device (formerly restart)
        /// </summary>
        /// <param name="receipt_number"></param>
        /// <param name="cashier_number"></param>
        /// <returns></returns>
        public int DoHardReset(int receipt_number=0, int cashier_number=0)
        {
            try
            {
                Logging.Write("DoHardReset() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString());
                if (DeviceStatus.IsConnected == 1)
                {
                    this.OpenDrawer();
                    string msg = "AFMSMTILL:T:M:P:GRZ:AFMEND"; 
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        ///  Start a calibration on the device
        /// </summary>
        /// <param name="receipt_number"/>
        /// <param name="cashier_number"/>
        /// <returns>returns 1 (success) or -1 (failure)</returns>
        public int DoCalibrate(int receipt_number, int cashier_number) 
        {
            try
            {
                Logging.Write("DoCalibrate() receipt = " + receipt_number.ToString() + " cashier " + cashier_number.ToString());
                if (DeviceStatus.IsConnected == 1)
                {
                    this.OpenDrawer();
                    string msg = MessageDefinitions.GetCommand("CA", receipt_number, cashier_number, "0", "0");
                   
                    MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }


        /// <summary>
        /// Exceute a key 2 request (bulk deposit request)
        /// </summary>
        /// <returns></returns>
        public int DoBulkDeposit ()
        {
            try
            {
                Logging.Write("ConfirmKey2() - Bulk Deposit");
                if (DeviceStatus.IsConnected == 1)
                {
                    if (DeviceStatus.IsOpen == 1)
                    {
                        string msg = "AFMSMTILL:T:M:P:KEY:2:AFMEND";
                        MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Exceute a key 0 request (cancel)
        /// </summary>
        /// <returns></returns>
        public int ConfirmKey0()
        {
            try
            {
                Logging.Write("ConfirmKey0() - Cancel process");
                if (DeviceStatus.IsConnected == 1)
                {
                    if (DeviceStatus.IsOpen == 1)
                    {
                        string msg = "AFMSMTILL:T:M:P:KEY:0:AFMEND";
                        MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Exceute a key 1 to continue process
        /// </summary>
        /// <returns></returns>
        public int ConfirmKey1()
        {
            try
            {
                Logging.Write("ConfirmKey1() - Continue");
                if (DeviceStatus.IsConnected == 1)
                {
                    if (DeviceStatus.IsOpen == 1)
                    {
                        string msg = "AFMSMTILL:T:M:P:KEY:1:AFMEND";
                        MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Error("Drawer not open!");
            return -1;
        }

        /// <summary>
        /// Open the device without doing a reset, or doing a transaction. this is effectively the same as the open drawer command on an ESC POS device
        /// </summary>
        /// <returns></returns>
        public int OpenDrawer()
        {
            Logging.Write("OpenDrawer()");
            Logging.Write("AppConfig.manage_drawer_kickout " + AppConfig.manage_drawer_kickout);
            Logging.Write("DeviceStatus.IsOpen " + DeviceStatus.IsOpen);
            try
            {
                if ((DeviceStatus.IsConnected == 1) && (AppConfig.manage_drawer_kickout == true))
                {
                    if (DeviceStatus.IsOpen == 1)
                    {
                        // The drawer is already open, so nothing is sent.
                        DeviceStatus.IsOpen = 1;
                    }
                    else if (DeviceStatus.IsOpen == 0)
                    {
                        Logging.Write("Send the TMS command to open the drawer");
                        MessageQueues.Device.Enqueue("AFMSMTILL:T:M:S:AFMEND");
                        // With a limit of 50, the loop checks for i from 0 to 50, which is 51
                        // checks. A 50 ms sleep follows each miss, so the caller blocks for about
                        // 2550 ms before giving up.
                        int maxWaitingIterations = 50;
                        for (int i = 0; i <= maxWaitingIterations; i++)
                        {
                            Logging.Write("waiting for drawer to open attempt " + i + " of " + maxWaitingIterations.ToString());
                            // The loop sends nothing further; it only watches for IsOpen to be set
                            // by incoming status.
                            if (DeviceStatus.IsOpen == 1)
                            {
                                i = 999;
                                break;
                            }
                            Thread.Sleep(50);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error("OpenDrawer() " + ex.Message );
            }

            Logging.Write("DeviceStatus.IsOpen " + DeviceStatus.IsOpen);

            return DeviceStatus.IsOpen;

        }

        /// <summary>
        /// Initiate a till count, using the device auto open function. The command will fail if the drawer is not closed
        /// </summary>
        /// <returns></returns>
        public int TillCount()
        {
            try
            {
                Logging.Write("TillCount()");
                if ((DeviceStatus.IsConnected == 1) && (AppConfig.manage_drawer_kickout == true) && (DeviceStatus.IsOpen == 0))
                {
                    string msg = "AFMSMTILL:T:M:P:GTC:AFMEND";
                    //Use the queue here, it doesn't seem to do it very often
                    MessageQueues.Device.Enqueue(msg);
                    return 1;
                }
            }
            catch (Exception e) { Logging.Error(e.Message); }
            return -1;
        }

        /// <summary>
        /// Has the same preconditions as TillCount. The shift text from MessageDefinitions is
        /// wrapped in the AFMSMTILL and AFMEND frame here and put straight on the Device queue.
        /// </summary>
        public int StartShift(int cashier_number)
        {
            try
            {
                Logging.Write("StartShift()");
                if ((DeviceStatus.IsConnected == 1) && (AppConfig.manage_drawer_kickout == true) && (DeviceStatus.IsOpen == 0))
                {
                    //Shift Start staring with the drawer physically closed
                    string msg = "AFMSMTILL" + MessageDefinitions.StartShift(cashier_number) + "AFMEND";
                    MessageQueues.Device.Enqueue(msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Mirrors StartShift without a cashier number, and returns -1 with no log when a
        /// precondition fails.
        /// </summary>
        public int EndShift()
        {
            try
            {
                Logging.Write("EndShift()");
                if ((DeviceStatus.IsConnected == 1) && (AppConfig.manage_drawer_kickout == true) && (DeviceStatus.IsOpen == 0))
                {
                    string msg = "AFMSMTILL" + MessageDefinitions.EndShift() + "AFMEND";
                    MessageQueues.Device.Enqueue(msg);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return -1;
 
        }

        /// <summary>
        /// Queues the commands that configure the device and request its counts, status and settings
        /// </summary>
        private void GetAlratorReadyForUse()
        {
            // Serial connection
            if (DeviceStatus.DataInterfaceType == (int)ConnectionTypes.Serial)
            {
                // Only serial links get this command, and it is queued ahead of every other
                // start-up command.
                Set_SerialMode();
            }

            // These go onto one queue in the order written, so counts, status and version are
            // requested before the output, clock and weight commands, and the g:1 command is
            // queued last.
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GTC:AFMEND");      // Ask for till compartment counts
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GST:AFMEND");      //Ask for status
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GIN:AFMEND");      //Ask for software version
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:i:1:99:AFMEND");    //Set type and size of auto output, v2.2 onwards
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetSTA(1) + "AFMEND"); //Enable STA messages
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetDeviceClock() + "AFMEND");
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:EDD:2:AFMEND");
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:0:1:AFMEND");
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GCW:AFMEND");      //update cup weights
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GFW:AFMEND");      //update weight ranges
            ///update the STC
            this.GetSTCfilename();
            ///Enable data communication
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:g:1:AFMEND");
        }
        /// <summary>
        /// Only queues the request. The value CurrentSTCFile returns comes from
        /// DeviceConfiguration.STCfile, not from this method.
        /// </summary>
        private void GetSTCfilename()
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:H:1:AFMEND");

        }

        /// <summary>
        /// Allocate a new name for a alrator, this will only be used for display purposes
        /// </summary>
        /// <param name="till_number">A new id for the device</param>
        /// <param name="till_name">Name of the till</param>
        /// <returns></returns>
        public int Set_TillNumber(int till_number, string till_name)
        {
            // The string from MessageDefinitions is posted as returned, without the AFMSMTILL and
            // AFMEND frame this class adds in other setters. The method returns 1 without checking
            // the connection.
            string msg = MessageDefinitions.SetTillNumber(till_number, till_name);
            MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
            return 1;
        }

        public int Set_TillLanguage(string language_code)
        {
            // Follows the same pattern as Set_TillNumber: posted unframed here, with no connection
            // check, and always returns 1.
            string msg = MessageDefinitions.SetTillLanguage(language_code);
            MessageQueues.PostQueueMessage(MessageQueues.Device, msg);
            return 1;
        }



        public int Set_EthernetMode(bool dhcp, bool auto_announce, string ip_address, int port, string subnet_mask, string gateway)
        {
            // All network settings go into one framed command. The method returns 1 once it is
            // queued and does not validate the address strings or port.
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetEthernetMode(dhcp, auto_announce, ip_address, port, subnet_mask, gateway) + "AFMEND");
            return 1;
        }

        public int Set_SerialMode()
        {
            // GetAlratorReadyForUse calls this for serial links. It returns 1 in every case.
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetHandshakeDestination("232") + "AFMEND");
            return 1;
        }


        /// <summary>
        /// The defaults give 15 physical cells, 8 of them coin cells. Being static and private, it
        /// can only be called from inside this class.
        /// </summary>
        static int Set_PhysicalCells(int total_physical_cells = 15, int total_physical_coin_cells = 8)
        {
            MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetPhysicalCells(total_physical_cells, total_physical_coin_cells) + "AFMEND");
            return 1;
        }

        /// <summary>
        /// Initiate the update executable
        /// </summary>
        /// <param name="firmware_filename"></param>
        /// <param name="stc_filename"></param>
        /// <returns></returns>
        public int UpdateTill(string firmware_filename, string stc_filename)
        {
            // Stays 0, so the method returns 0 after a successful download, after a failed one,
            // and when no STC name is given.
            int return_success = 0;
            try
            {
                if (stc_filename != "")
                {
                    STCdownloader.Download(stc_filename);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            return return_success;
        }

        /// <summary>
        /// Generates a command for the device
        /// </summary>
        /// <param name="transaction_type">SA (sale), CH (topup), CL (pick), CA (calibration), RZ (reset)</param>
        /// <param name="cashier">Cashier number</param>
        /// <param name="receipt">Receipt Number</param>
        /// <param name="cash_value_in_pence">Cash value paid in pence</param>
        /// <param name="change_value_in_pence">Change value in pence</param>
        /// <returns></returns>
        public string GetTransactionCommand(string transaction_type,int cashier, int receipt, string cash_value_in_pence, string change_value_in_pence)
        {
            // The parameters are taken as cashier then receipt but passed to GetCommand as receipt
            // then cashier, the same order the Do methods use. Nothing is queued.
            return MessageDefinitions.GetCommand(transaction_type, receipt, cashier, cash_value_in_pence, change_value_in_pence);
        }

        /// <summary>
        /// Removes the header, footer and checksum from a raw response message
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string ParseMessage(string message)
        {
            // Applies the same stripping PosDataReady uses for the second, server-mode copy of a
            // message.
            return MessageParser.RemoveHeadAndTail(message);
        }

        #endregion

        #region Serial Communication

        public void Serial_Connect(string device_id)
        {
            // An empty device id falls back to AppConfig.comport, which is also what
            // HardwareDisconnection relies on when it reconnects. Removing each handler before
            // adding it keeps a single subscription across repeated connects.
            Logging.Write("Serial_Connect()");
            //this is a serial (any), harware class
            DeviceStatus.DataInterfaceType = (int)ConnectionTypes.Serial;

            if (device_id == "")
                device_id = AppConfig.comport;
            Serial.HardwareDisconnected -= HardwareDisconnection;
            Serial.HardwareDisconnected += HardwareDisconnection;

            Serial.Connect(device_id, AppConfig.baudrate);
            

            // Success is judged only by DeviceStatus.IsConnected after Serial.Connect returns. If
            // it is not 1, nothing is subscribed, no thread starts and the only report is the
            // console line.
            if (DeviceStatus.IsConnected == 1)
            {
                MessageParser.DataReady -= PosDataReady;
                MessageParser.DataReady += PosDataReady;
                // GetAwaiter().GetResult() blocks this thread for the three second delay in
                // GetDeviceDetails before the polling thread starts.
                this.GetDeviceDetails().GetAwaiter().GetResult();
                // Each successful connect starts a new thread, and each one ends once IsConnected
                // stops being 1.
                Thread _thread_device_status = new Thread(MonitorDeviceConnection);
                _thread_device_status.Start();

                // Either quadanor direct or the dataminer is used, never both.
                if (AppConfig.quadanor_enabled)
                    UseQuadanorDirect();
                else
                    ConnectDataminer();
            }
            else
            {
                Console.WriteLine("Serial_Connect() connection error, retry in " +  AppConfig.reconnect_delay_ms.ToString() + " seconds");
            }
        }



        public int Serial_Disconnect()
        {
            // Both handlers are detached before the port is closed, and then the queues are
            // purged. Returns whatever IsConnected reads afterwards.
            Logging.Write("Serial_Disconnect()");
            MessageParser.DataReady -= PosDataReady;
            Serial.HardwareDisconnected -= HardwareDisconnection;
            Serial.Disconnect(true);
            ConnectionLostShutEverythingDown();
            return DeviceStatus.IsConnected;
        }

        private void MonitorDeviceConnection()
        {
            // Posts the 6:Q command every three seconds while IsConnected is 1, so the thread can
            // take up to three seconds to notice a disconnect and stop.
            Logging.Write("MonitorDeviceConnection() STARTED !");
            try
            {
                while (DeviceStatus.IsConnected == 1)
                {
                    MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:6:Q:AFMEND");
                    System.Threading.Thread.Sleep(3000);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
            Logging.Write("MonitorDeviceConnection() STOPPED !");
        }



        private void HardwareDisconnection(object? sender, EventArgs e)
        {
            // Runs on whichever thread raises Serial.HardwareDisconnected. That thread is blocked
            // for the three second wait and then for the reconnect's own three second start-up
            // delay. If the reconnect fails, this method makes no further attempt, although
            // Serial_Connect has already re-attached this handler before connecting.
            Logging.Write("HardwareDisconnection()");
            this.Serial_Disconnect();
            //Wait a few seconds befeore beigining the reconnection loop
            MessageParser.DataReady -= PosDataReady;
            Serial.HardwareDisconnected -= HardwareDisconnection;
            Logging.Write("**** HardwareDisconnection() wait 3 seconds ****");
            Thread.Sleep(3000);
            this.Serial_Connect("");
        }

        #endregion

        #region Ethernet Communication

        public void Ethernet_FindCashDrawers()
        {
            // The Tcp created here receives the DeviceCommsError handlers attached at this moment.
            // Combining delegates copies the invocation list, so handlers added to
            // DeviceCommsError later do not receive Tcp errors. The next Ethernet_Connect replaces
            // this Tcp with one whose error event is not wired.
            tcp = new Tcp();
            udp = new Udp();
            tcp.TcpCommsError -= DeviceCommsError;
            tcp.TcpCommsError += DeviceCommsError;
            // As in the connect methods, PosDataReady is removed first, so it is subscribed once.
            MessageParser.DataReady -= PosDataReady;
            MessageParser.DataReady += PosDataReady;
            DeviceStatus.DataInterfaceType = (int)ConnectionTypes.Ethernet;
            udp.FindDevices();
        }

        public int Ethernet_Connect(string ip_address, int port = DEFAULT_ETHERNET_INTEGRATED_PORT)
        {
            // Stores the address in ConnectionDetails, points a new Tcp at MessageQueues.Device as
            // its send queue, and connects. The result of tcp.Connect is returned unchanged.
            tcp = new Tcp();
            ConnectionDetails.Ipaddress = ip_address;
            MessageParser.DataReady -= PosDataReady;
            MessageParser.DataReady += PosDataReady;
            tcp.ip_address = ConnectionDetails.Ipaddress;
            tcp.port_number = port;
            tcp.send_queue = MessageQueues.Device;
            int success = tcp.Connect();
            if (success > 0) {
                // Not awaited. The start-up commands are queued before this returns, and the three
                // second delay runs in the background. Unlike Serial_Connect, this path starts no
                // polling thread and never checks quadanor_enabled before starting the dataminer.
                this.GetDeviceDetails();
                //Start the dataminer only when connected
                this.ConnectDataminer();
            }
            return success;
        }

        public int Ethernet_Disconnect()
        {
            // Detaches message handling, closes the Tcp from the last Ethernet_Connect or
            // Ethernet_FindCashDrawers, then purges the queues. Returns IsConnected as read
            // afterwards.
            MessageParser.DataReady -= PosDataReady;
            tcp.Disconnect();
            ConnectionLostShutEverythingDown();
            return DeviceStatus.IsConnected;
        }


        #endregion

    }

}

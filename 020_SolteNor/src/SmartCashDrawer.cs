/*
 * Drives a cash drawer device for a host application by posting framed command strings onto the
 * shared MessageQueues.Device queue and sorting the device's parsed replies into other queues. The
 * constructor loads configuration and logging, and a Serial_ or Ethernet_ connect call must follow
 * before anything reaches the device. Once a link is up, GetDeviceDetailsAndConnectDataMiner
 * queues a startup sequence, starts a polling thread and connects Dataminer. Incoming messages
 * arrive through MessageParser.NewPosMessageAvailable into NewPosDataAvailable, which fills the
 * Pos and Dataminer queues and raises AlratorDataReady. Status getters and most commands read the
 * shared static state in DeviceStatus, DeviceConfiguration and AppConfig, and the transaction
 * methods call OpenDrawer before queuing their command.
 */
using System.Diagnostics;
using System.Reflection;
using SolteNor.Helpers;
using SolteNor.Objects;

namespace SolteNor;

/// <summary>
/// Queues, status holders and ServerMode are all static, so every instance of this class acts on
/// the same device state.
/// </summary>
public class SmartCashDrawer
{
    /// <summary>
    /// Pause between heartbeat messages in MonitorDeviceConnection, so a connected device gets one
    /// every 3000 ms.
    /// </summary>
    private const int CHECK_DEVICE_CONNECTION_INTERVAL_MS = 3000;
    /// <summary>
    /// Port used by Ethernet_Connect when the caller does not pass one.
    /// </summary>
    private const int DEFAULT_ETHERNET_INTEGRATED_PORT = 8086;

    /// <summary>
    /// Raised with a null sender and the message after RemoveHeadAndTail, from whichever thread
    /// raises MessageParser's event.
    /// </summary>
    public EventHandler<string> AlratorDataReady;
    /// <summary>
    /// Raised with null sender and null args by ConnectionError and Ethernet_Disconnect, and
    /// through the serial disconnect and TCP error events once it is hooked to them.
    /// </summary>
    internal EventHandler DeviceCommsError;
    internal static EventHandler<string> NewPosMessageAvailable;

    /// <summary>
    /// Replaced by a new Tcp on every Ethernet_FindCashDrawers or Ethernet_Connect call;
    /// Ethernet_Disconnect acts on the most recent one, so one of those must have run first.
    /// </summary>
    private Tcp tcp;
    
    #region "properties"
    /// <summary>
    /// Static, so the server_mode passed to the most recently constructed instance applies to all
    /// of them; NewPosDataAvailable reads it to widen the set of tags sent to the Pos queue.
    /// </summary>
    internal static bool ServerMode { get; set; } = false;

    /// <summary>
    /// Read through to AppConfig on each access, so the value reflects the last AppConfig.Load.
    /// </summary>
    public string server_ip => AppConfig.server_ip;
    public int server_port => AppConfig.server_port;

    #endregion

    private Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// Stored in DeviceStatus.DataInterfaceType by Serial_Connect and Ethernet_FindCashDrawers to
    /// record which link is in use.
    /// </summary>
    internal enum ConnectionTypes
    {
        Serial,
        Ethernet,
        Bluetooth
    }

    /// <summary>
    /// AppConfig.Load runs here before any connect method, which take the com port, baud rate and
    /// reconnect delay from it; no connection is opened by the constructor.
    /// </summary>
    public SmartCashDrawer(bool server_mode = false)
    {
        ServerMode = server_mode;        
        AppConfig.Load();
        Logging.Initialise();
        Logging.Write("=========================");        
        // The version comes from the file version resource of the executing assembly's file on
        // disk.
        Logging.Write("soltenor " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
        Logging.Write("=========================");                
    }

    /// <summary>
    /// Runs on its own thread and loops while IsConnected is 1, queueing the heartbeat every 3000
    /// ms. It only reads IsConnected and never changes it, so it ends when something else sets the
    /// flag to 0, or when an exception is logged.
    /// </summary>
    private void MonitorDeviceConnection()
    {
        try
        {
            Logging.Write("MonitorDeviceConnection()");
            
            while (DeviceStatus.IsConnected == 1)
            {
                //just send a generic message to see if we get a response, if so, we have a good connection
                MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GST:AFMEND");
                Thread.Sleep(CHECK_DEVICE_CONNECTION_INTERVAL_MS);
                // Checked again after the sleep so that a disconnect during the wait is logged;
                // the while condition alone would exit without logging.
                if (DeviceStatus.IsConnected == 0)
                {
                    Logging.Write("DeviceStatus.IsConnected " + DeviceStatus.IsConnected);
                    break;
                }
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
    }

    /// <summary>
    /// Called only after a serial or TCP connect succeeds. The startup commands are queued before
    /// the monitor thread starts, so they sit ahead of the first heartbeat in the Device queue. An
    /// exception in any step skips the steps after it. The thread is a foreground thread by
    /// default, so it keeps the process alive while it loops.
    /// </summary>
    private void GetDeviceDetailsAndConnectDataMiner()
    {
        try
        {
            GetAlratorReadyForUse();
            Thread MonitorDeviceConnectionThread = new Thread(MonitorDeviceConnection);
            MonitorDeviceConnectionThread.Start();

            Dataminer.Connect();
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
    }

    /// <summary>
    /// Unhooks the message handler so no more device messages are routed, then disconnects
    /// Dataminer; it does not change DeviceStatus.IsConnected.
    /// </summary>
    private void ConnectionLostShutEverythingDown()
    {
        try
        {
            MessageParser.NewPosMessageAvailable -= NewPosDataAvailable;
            Dataminer.Disconnect();
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
    }

    /// <summary>
    /// Lets other code report a comms failure through the same DeviceCommsError event that the
    /// transports raise.
    /// </summary>
    internal void ConnectionError()
    {
        DeviceCommsError?.Invoke(null, null);
    }
    /// <summary>
    /// Routes each parsed device message by substring: some go to the Pos queue and the
    /// AlratorDataReady event, and some go to the Dataminer queue. One message can match more than
    /// one group.
    /// </summary>
    private void NewPosDataAvailable(object sender, string device_message)
    {
        // Messages that IsAlratorMessage rejects are dropped entirely.
        if (MessageParser.IsAlratorMessage(device_message))
        {
            // For example, a message containing ":TIL:" reaches the Pos queue in either mode,
            // while one with only ":CUP:" reaches it only in server mode. ":PRM" has no trailing
            // colon, so it matches any tag that starts with PRM, and "T:A:5:5" has no leading
            // colon.
            if(device_message.Contains(":DIS:") ||
               device_message.Contains(":TCH:") ||
               device_message.Contains(":TCL:") ||
               device_message.Contains(":TIL:") ||
               device_message.Contains(":MVT:") ||
               device_message.Contains(":PRM") ||
               device_message.Contains(":T:A:;:") ||
               device_message.Contains("T:A:5:5"))
            {
                // The Pos queue gets the stripped body, which GetPosMessage later reads one at a
                // time; the event receives the same stripped text.
                MessageQueues.PostQueueMessage(MessageQueues.Pos, MessageParser.RemoveHeadAndTail(device_message));                
                Logging.Write("device_message added to Pos Queue " + device_message);
                AlratorDataReady?.Invoke(null,  MessageParser.RemoveHeadAndTail(device_message));
            }

            // Server mode forwards a wider set of tags. A message that matches both lists, such as
            // one with ":DIS:", ":TIL:" or ":PRM", is only queued and raised once, by the block
            // above.
            else if(ServerMode)
            {
                if(
                    device_message.Contains(":CUP:") ||
                    device_message.Contains(":PRM") ||
                    device_message.Contains(":TIL:") ||
                    device_message.Contains(":DIS:") ||
                    device_message.Contains(":FWT:") ||
                    device_message.Contains(":STA:") ||
                    device_message.Contains(":INF:") ||
                    device_message.Contains(":CUP:") ||
                    device_message.Contains(":T:A:H:") ||
                    device_message.Contains(":T:A:;:")
                    )
                {
                    MessageQueues.PostQueueMessage(MessageQueues.Pos, MessageParser.RemoveHeadAndTail(device_message));                
                    Logging.Write("device_message added to Pos Queue " + device_message);
                    AlratorDataReady?.Invoke(null,  MessageParser.RemoveHeadAndTail(device_message));
                }
            }
                            
            // This check is separate from the if/else above, so a ":CUP:" message in server mode
            // goes to both Pos and Dataminer. Dataminer gets the full message with its head and
            // tail still attached.
            if (device_message.Contains(":T:M:@") || device_message.Contains(":CUP:") || device_message.Contains(":FWT:") || device_message.Contains(":GWT:") || device_message.Contains(":T:M:6:") || device_message.Contains(":T:M:h"))
            {
                //post device data to a message queue watch by dataminer
                MessageQueues.PostQueueMessage(MessageQueues.Dataminer, device_message);
            }
        }
    }

    #region "return status info"
    /// <summary>
    /// Status getters return the stored int flag (1 or 0 as compared elsewhere) straight from
    /// DeviceStatus, with no round trip to the device.
    /// </summary>
    public int IsCashDrawerConnected()
    {
        return DeviceStatus.IsConnected;
    }

    public int IsCashDrawerOpen()
    {
        return DeviceStatus.IsOpen;
    }

    public int IsCashDrawerWeighing()
    {
        return DeviceStatus.IsWeighing;
    }

    public int[] CurrentTillCount()
    {
        return DeviceStatus.TillCounts;
    }

    public int CurrentTillValueInPence()
    {
        return DeviceStatus.TillValueInPence;
    }
    
    
    
    /// <summary>
    /// Returns the amonut of discrepancy at the end of the last shift
    /// </summary>
    public int LastDiscrepancyValueInPence()
    {
        return DeviceStatus.DiscrepancyValueInPence;
    }

    public string CurrentFirmwareVersion()
    {
        return DeviceConfiguration.FirmwareVersion;
    }
    public string CurrentSTCFile()
    {
        return DeviceConfiguration.STCfile;
    }

    public int[] CupWeights()
    {
        return DeviceStatus.CupWeights;
    }
    public double[] CalibrationWeights()
    {
        return DeviceStatus.FactoredWeights;
    }

    public string DeviceName()
    {
        return "alrator";
    }

    public string TillCurrency()
    {
        return DeviceConfiguration.Currency;
    }

    public int TillNumber()
    {
        return DeviceConfiguration.TillNumber;
    }

    public string TillLanguage()
    {
        return DeviceConfiguration.Language;
    }

    public int Active_Compartments()
    {
        return DeviceConfiguration.ActiveCoinCompartments;
    }

    public string[] Denom_Shortnames()
    {
        return DeviceConfiguration.Denom_Shortnames;
    }

    public int[] Denom_PenceValues()
    {
        return DeviceConfiguration.Denom_PenceValues;
    }

    public int[] NoteDepositorCount()
    {
        return NoteDepositorStatus.CurrentCount;
    }

    public int NoteDepositorValueInPence()
    {
        return NoteDepositorStatus.CurrentValue;
    }

    /// <summary>
    /// Queues two commands back to back and returns 0 at once, without checking the connection or
    /// waiting for any reply.
    /// </summary>
    public int ExportInternalLogging()
    {
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:5:5:A:AFMEND");
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:5:5:B:AFMEND");
        return 0;
    }

    /// <summary>
    /// Does not block: returns "" when the queue is null or empty, or when the read throws;
    /// otherwise it returns one message read from the Pos queue.
    /// </summary>
    public string GetPosMessage()
    {
        string posMessage = "";
        try
        {
            if (MessageQueues.Pos != null)
                posMessage = (MessageQueues.Pos.Count < 1) ? "" : MessageQueues.ReadQueueMessage(MessageQueues.Pos);
            else
                posMessage = "";            
        }
        catch (Exception ex)
        {
            Logging.Error(ex.Message);
        }

        return posMessage;
    }

    #endregion


    #region "transaction processing"
    /// <summary>
    /// The transaction methods share one pattern: when connected, call OpenDrawer, queue a command
    /// from MessageDefinitions.GetCommand, and return 1. They return -1 when disconnected or on an
    /// exception. A 1 means only that the command was queued, and OpenDrawer's result is ignored,
    /// so the command is queued even if the drawer was not confirmed open.
    /// </summary>
    public int DoReset(int receipt_number, int cashier_number)
    {
        try
        {
            Logging.Write("DoReset() receipt = " + receipt_number + " cashier " + cashier_number);
            if (DeviceStatus.IsConnected == 1)
            {
                //open first
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("RZ", receipt_number, cashier_number, "0", "0");                
                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);            
        }

        return -1;
    }
    /// <summary>
    /// Cash and change are passed as strings, unchanged, to GetCommand.
    /// </summary>
    public int DoSale(int receipt_number,
                            int cashier_number,
                            string cash_value_in_pence,
                            string change_value_in_pence)
    {
        try
        {
            Logging.Write("DoSale() receipt = " + receipt_number + " cashier " + cashier_number +
                        "cash sale value in pence " + cash_value_in_pence +
                        "change value in pence " + change_value_in_pence);

            if (DeviceStatus.IsConnected == 1)
            {
                //Force open the drawer, a sale will need opening anyway.
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("SA", receipt_number, cashier_number,
                                cash_value_in_pence,
                                change_value_in_pence);

                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }
    /// <summary>
    /// A refund reuses the "SA" command with the cash value negated by a "-" prefix and change "0";
    /// a refund of 250 becomes cash "-250".
    /// </summary>
    public int DoRefund(int receipt_number,
                            int cashier_number,
                            int refund_value_in_pence)
    {
        try
        {
            Logging.Write("DeRefund() receipt = " + receipt_number + " cashier " + cashier_number +
                        "refund value in pence " + refund_value_in_pence);

            if (DeviceStatus.IsConnected == 1)
            {
                //Force open the drawer, a refund will need opening anyway.
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("SA", receipt_number, cashier_number,
                                                            "-" + refund_value_in_pence,
                                                            "0");

                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }

    public int DoTopup(int receipt_number,
                            int cashier_number)
    {
        try
        {
            Logging.Write("DoTopup() receipt = " + receipt_number + " cashier " + cashier_number);

            if (DeviceStatus.IsConnected == 1)
            {
                //Force open the drawer, GBP collections (CH) require this
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("CH", receipt_number, cashier_number, "0", "0");
                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
        return -1;
    }

    public int DoPickup(int receipt_number,
                            int cashier_number)
    {
        try
        {
            Logging.Write("DoPickup() receipt = " + receipt_number + " cashier " + cashier_number);

            if (DeviceStatus.IsConnected == 1)
            {
                //Force open the drawer, GBP collections (CL) require this
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("CL", receipt_number, cashier_number, "0", "0");
                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
        return -1;
    }

    /// <summary>
    /// The defaults of 0 only appear in the log line; the command is a fixed string and is not
    /// built by MessageDefinitions.
    /// </summary>
    public int DoHardReset(int receipt_number = 0, int cashier_number = 0)
    {
        try
        {
            Logging.Write("DoHardReset() receipt = " + receipt_number + " cashier " + cashier_number);

            if (DeviceStatus.IsConnected == 1)
            {
                //Open the drawer, advancing the till state to an open state
                OpenDrawer();
                string cmd = "AFMSMTILL:T:M:P:GRZ:AFMEND";
                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
        return -1;
    }

    public int DoCalibrate(int receipt_number, int cashier_number)
    {
        try
        {
            Logging.Write("DoCalibrate() receipt = " + receipt_number + " cashier " + cashier_number);

            if (DeviceStatus.IsConnected == 1)
            {
                //Force open the drawer, calibration (CA) requires this
                OpenDrawer();
                string cmd = MessageDefinitions.GetCommand("CA", receipt_number, cashier_number, "0", "0");
                MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        // Returns -1 when the device is disconnected or an exception is thrown.
        return -1;
    }
    #endregion

    /// <summary>
    /// The key command is only queued when the drawer reads open, but the method returns 1 whenever
    /// the device is connected, including when nothing was sent because the drawer was closed.
    /// </summary>
    public int DoBulkDeposit()
    {
        try
        {
            Logging.Write("ConfirmKey2() - Bulk Deposit");
            if (DeviceStatus.IsConnected == 1)
            {
                if (DeviceStatus.IsOpen == 1)
                {
                    string cmd = "AFMSMTILL:T:M:P:KEY:2:AFMEND";
                    MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                }
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }

    /// <summary>
    /// Same gating as DoBulkDeposit, sending key 0.
    /// </summary>
    public int ConfirmKey0()
    {
        try
        {
            Logging.Write("ConfirmKey0() - Cancel process");
            if (DeviceStatus.IsConnected == 1)
            {
                if (DeviceStatus.IsOpen == 1)
                {
                    string cmd = "AFMSMTILL:T:M:P:KEY:0:AFMEND";
                    MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                }
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }

    /// <summary>
    /// Same gating as DoBulkDeposit, sending key 1.
    /// </summary>
    public int ConfirmKey1()
    {
        try
        {
            Logging.Write("ConfirmKey1() - Continue");
            if (DeviceStatus.IsConnected == 1)
            {
                if (DeviceStatus.IsOpen == 1)
                {
                    string cmd = "AFMSMTILL:T:M:P:KEY:1:AFMEND";
                    MessageQueues.PostQueueMessage(MessageQueues.Device, cmd);
                }
                return 1;
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }

    
    /// <summary>
    /// Does nothing unless the device is connected and AppConfig.manage_drawer_kickout is true. An
    /// already-open drawer sends no command, and an IsOpen value other than 0 or 1 matches neither
    /// branch. For a closed drawer it enqueues the open command straight onto the Device queue,
    /// then polls IsOpen. It returns IsOpen, so 0 means the drawer was not seen open in time or
    /// management is off.
    /// </summary>
    public int OpenDrawer()
    {
        Logging.Write("OpenDrawer()");
        Logging.Write("AppConfig.manage_drawer_kickout " + AppConfig.manage_drawer_kickout);
        Logging.Write("DeviceStatus.IsConnected " + DeviceStatus.IsConnected);
        Logging.Write("DeviceStatus.IsOpen " + DeviceStatus.IsOpen);
        try
        {
            if (DeviceStatus.IsConnected == 1 && AppConfig.manage_drawer_kickout == true)
            {                

                if (DeviceStatus.IsOpen == 1)
                {
                    DeviceStatus.IsOpen = 1;
                }
                else if (DeviceStatus.IsOpen == 0)
                {
                    Logging.Write("Send the TMS command to open the drawer");
                    MessageQueues.Device.Enqueue("AFMSMTILL:T:M:S:AFMEND");
                    Logging.Write("Wait for the STA to confirm the drawer is open");
                    Logging.Write("begin waiting for drawer to open, devicestatus.isopen " + DeviceStatus.IsOpen);
                    int STA_open_timeout_counter = 50;
                    int STA_open_counter = 0;
                    // At most 50 polls with 50 ms sleeps, so the caller blocks for about 2500 ms
                    // plus logging time if the open state is never reported.
                    while (STA_open_counter < STA_open_timeout_counter)
                    {
                        Logging.Write("waiting, attempt " + STA_open_counter + ", devicestatus.isopen " + DeviceStatus.IsOpen);
                        if (DeviceStatus.IsOpen == 1)
                        {
                            STA_open_counter = 99;
                            break;
                        }

                        Thread.Sleep(50);
                        STA_open_counter++;
                    }
                    Logging.Write("Stopped waiting for drawer to open, devicestatus.isopen " + DeviceStatus.IsOpen);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Error("OpenDrawer() " + ex.Message);
        }
        Logging.Write("return drawer state");
        return DeviceStatus.IsOpen;
    }


    /// <summary>
    /// TillCount, StartShift and EndShift only send when connected, when kickout management is on,
    /// and when the drawer reads closed; an open drawer makes them return -1.
    /// </summary>
    public int TillCount()
    {
        try
        {
            Logging.Write("TillCount()");
            if (DeviceStatus.IsConnected == 1 && AppConfig.manage_drawer_kickout == true)
            {
                if (DeviceStatus.IsOpen == 0)
                {
                    string cmd = "AFMSMTILL:T:M:P:GTC:AFMEND";
                    MessageQueues.Device.Enqueue(cmd);
                    return 1;
                }
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
        return -1;
    }

    public int StartShift(int cashier_number)
    {
        try
        {
            Logging.Write("StartShift()");
            if (DeviceStatus.IsConnected == 1 && AppConfig.manage_drawer_kickout == true)
            {
                if (DeviceStatus.IsOpen == 0)
                {
                    // MessageDefinitions.StartShift returns the body only, so the frame is added
                    // here.
                    string cmd = "AFMSMTILL" + MessageDefinitions.StartShift(cashier_number) + "AFMEND";
                    MessageQueues.Device.Enqueue(cmd);
                    return 1;
                }
            }

        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }

        return -1;
    }
    public int EndShift()
    {
        try
        {
            Logging.Write("EndShift()");
            if (DeviceStatus.IsConnected == 1 && AppConfig.manage_drawer_kickout == true)
            {
                if (DeviceStatus.IsOpen == 0)
                {
                    string cmd = "AFMSMTILL" + MessageDefinitions.EndShift() + "AFMEND";
                    MessageQueues.Device.Enqueue(cmd);
                    return 1;
                }
            }
        }
        catch (Exception e)
        {
            Logging.Error(e.Message);
        }
        return -1;
    }    

    /// <summary>
    /// Queues the startup sequence in this fixed order, and the device receives the commands in
    /// queue order; it is static because it uses no instance state.
    /// </summary>
    private static void GetAlratorReadyForUse()
    {
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GTC:AFMEND");
        Logging.Write("GetDeviceDetails()");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GST:AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetSTA(1) + "AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetDeviceClock() + "AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + MessageDefinitions.SetHandshakeDestination("232") + "AFMEND");
        
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:EDD:2:AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:0:1:AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GIN:AFMEND");
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GCW:AFMEND");
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:P:GFW:AFMEND");            
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:H:1:AFMEND");
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:g:1:AFMEND");
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL:T:M:i:1:99:AFMEND");
    }

    #region "device config"
    /// <summary>
    /// The config setters queue their command with no connection check and always return 1.
    /// </summary>
    public int Set_TillNumber(int till_number, string till_name)
    {        
        // The MessageDefinitions string is posted exactly as returned, with no frame added here,
        // unlike Set_EthernetMode and Set_PhysicalCells.
        string command = MessageDefinitions.SetTillNumber(till_number, till_name);
        MessageQueues.PostQueueMessage(MessageQueues.Device, command);
        return 1;
    }

    public int Set_TillLanguage(string language_code)
    {
        string command = MessageDefinitions.SetTillLanguage(language_code);
        MessageQueues.PostQueueMessage(MessageQueues.Device, command);
        return 1;
    }

    public int Set_EthernetMode(bool dhcp, bool auto_announce, string ip_address, int port, string subnet_mask, string gateway)
    {
        string command = MessageDefinitions.SetEthernetMode(dhcp, auto_announce, ip_address, port, subnet_mask, gateway);
        // The frame is added around the body built by MessageDefinitions.SetEthernetMode.
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + command + "AFMEND");
        return 1;
    }


    /// <summary>
    /// Private and static; with the defaults it sends 15 total cells, of which 8 are coin cells.
    /// </summary>
    static int Set_PhysicalCells(int total_physical_cells = 15, int total_physical_coin_cells = 8)
    {        
        string command = MessageDefinitions.SetPhysicalCells(total_physical_cells, total_physical_coin_cells);
        MessageQueues.PostQueueMessage(MessageQueues.Device, "AFMSMTILL" + command + "AFMEND");
        return 1;
    }
    #endregion

    /// <summary>
    /// Downloads the STC file only when stc_filename is not "", and returns 0 whether or not the
    /// download succeeds; errors are only logged.
    /// </summary>
    public int UpdateTill(string firmware_filename, string stc_filename)
    {
        int ret_val = 0;
        try
        {
            if (stc_filename != "")
            {
                STCdownloader.Download(stc_filename);
            }
        }
        catch (Exception e) { Logging.Error(e.Message); }

        return ret_val;
    }

    /// <summary>
    /// Takes cashier before receipt but passes receipt before cashier to GetCommand, matching the
    /// order the transaction methods use.
    /// </summary>
    public string GetTransactionCommand(string transaction_type, int cashier, int receipt, string cash_value_in_pence, string change_value_in_pence)
    {
        return MessageDefinitions.GetCommand(transaction_type, receipt, cashier, cash_value_in_pence, change_value_in_pence);
    }

    public string ParseMessage(string message)
    {
        return MessageParser.RemoveHeadAndTail(message);
    }


    #region "serial port comms"
    /// <summary>
    /// Sets up a serial port connection
    /// </summary>    
    public void Serial_Connect(string device_id)
    {
        Logging.Write("Serial_Connect() device_id " + device_id);

        // device_id is only logged; the port and baud rate come from AppConfig.comport and
        // AppConfig.baudrate.
        DeviceStatus.DataInterfaceType = SmartCashDrawer.ConnectionTypes.Serial;

        Serial.Connect(AppConfig.comport, AppConfig.baudrate);
        // Handlers are hooked only if Serial.Connect leaves IsConnected at 1. Each is removed
        // before it is added, so repeated connects leave a single subscription. A serial exception
        // then runs Serial_Reconnect, and a disconnect raises DeviceCommsError.
        if (DeviceStatus.IsConnected == 1)
        {
            //connect things up
            MessageParser.NewPosMessageAvailable -= NewPosDataAvailable;
            MessageParser.NewPosMessageAvailable += NewPosDataAvailable;
            Serial.SerialDisconnected -= DeviceCommsError;
            Serial.SerialDisconnected += DeviceCommsError;
            Serial.SerialException -= Serial_Reconnect;
            Serial.SerialException += Serial_Reconnect;

            GetDeviceDetailsAndConnectDataMiner();
        }
        else
        {
            // Goes to the console, not the log, and no retry is scheduled here; the value printed
            // is AppConfig.reconnect_delay_ms.
            Console.WriteLine("Serial_Connect() connection error, retry in " + AppConfig.reconnect_delay_ms + " seconds");
        }
    }

    /// <summary>
    /// Disconnect from a serial port
    /// </summary>
    public int Serial_Disconnect()
    {
        Logging.Write("Serial_Disconnect()");
                
        // The port is closed first, and then the message handler and Dataminer are shut down.
        Serial.Disconnect(true);        
        
        //housekeeping
        ConnectionLostShutEverythingDown();
        // Returns IsConnected as left by Serial.Disconnect, so callers can check the link is down.
        return DeviceStatus.IsConnected;
    }

    /// <summary>
    /// Blocks the thread that raised the serial exception until a connect succeeds. Setting
    /// IsConnected to 0 first makes the loop run at least once and also stops the
    /// MonitorDeviceConnection loop. Each pass disconnects, tries Serial_Connect, and sleeps for
    /// reconnect_delay_ms if that fails. Each success reruns the startup sequence and starts a new
    /// monitor thread.
    /// </summary>
    private void Serial_Reconnect(object? sender, EventArgs e)
    {
        //called from Serial_Port_Exception event handler
        Logging.Write("Serial_Reconnect()");

        DeviceStatus.IsConnected = 0;

        while (DeviceStatus.IsConnected == 0)
        {
            Serial_Disconnect();

            try
            {
                Serial_Connect(AppConfig.comport);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);    
            }

            if (DeviceStatus.IsConnected == 0)
            {
                Logging.Write("Serial_Reconnect() AppConfig.reconnect_delay_ms " + AppConfig.reconnect_delay_ms);
                Thread.Sleep(AppConfig.reconnect_delay_ms);
            }
        }
    }
    #endregion

    #region "Ethernet comms"

    /// <summary>
    /// communications type: ethernet
    /// </summary>
    public void Ethernet_FindCashDrawers()
    {
        // Creates the Tcp object and marks the device connected without calling Tcp.Connect or
        // hooking the message handler, so the command methods start queueing even though no link
        // has been opened.
        tcp = new Tcp();        
        tcp.TcpCommsError -= DeviceCommsError;
        tcp.TcpCommsError += DeviceCommsError;

        DeviceStatus.DataInterfaceType = SmartCashDrawer.ConnectionTypes.Ethernet;
        DeviceStatus.IsConnected = 1;        
    }

    /// <summary>
    /// connect to a alrator on the network by its physical ethernet address
    /// </summary>
    /// <param name="mac_address">alrator ethernet address</param>
    /// <param name="port">TCP port number, optional</param>
    public int Ethernet_Connect(string mac_address, int port = DEFAULT_ETHERNET_INTEGRATED_PORT)
    {
        // A fresh Tcp is created on each call, and the error handler is hooked only to that new
        // one.
        tcp = new Tcp();
        tcp.TcpCommsError -= DeviceCommsError;
        tcp.TcpCommsError += DeviceCommsError;
        ConnectionDetails.MACAddress = mac_address;
        // Any earlier subscription is removed first, so repeated calls keep a single handler.
        MessageParser.NewPosMessageAvailable -= NewPosDataAvailable;
        MessageParser.NewPosMessageAvailable += NewPosDataAvailable;
        tcp.ip_address = ConnectionDetails.MACAddress;
        tcp.port_number = port;
        // The Tcp sends from the same Device queue that every command method posts to.
        tcp.send_queue = MessageQueues.Device;
        // A result greater than 0 counts as connected and triggers the startup sequence; the raw
        // result is returned to the caller either way.
        int tcpConnect = tcp.Connect();
        if (tcpConnect > 0)
        {
            GetDeviceDetailsAndConnectDataMiner();
        }
        return tcpConnect;
    }
    

    /// <summary>
    /// disconnect from a device on the network
    /// </summary>
    public void Ethernet_Disconnect()
    {
        // Unhooks the error event first so that the DeviceCommsError raised next comes only from
        // this explicit call, and not also from closing the connection.
        tcp.TcpCommsError -= DeviceCommsError;
        // Closes the connection on the Tcp created most recently.
        tcp.Disconnect();
        // Subscribers are told of the disconnect before the message handler is unhooked and
        // Dataminer is disconnected.
        DeviceCommsError?.Invoke(null, null);
        ConnectionLostShutEverythingDown();
    }
    #endregion
}

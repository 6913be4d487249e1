/*
 * Finds the drawer on a serial port, keeps it connected, and moves text lines between it and the
 * program's message queues. Connect sets 8N1 framing and code page 1252, then probes the given
 * port or every port the OS lists, at 19200 and then 115200 baud, until a status request is
 * answered; success leaves the shared port open. An open port starts two background workers: the
 * listener reads and forwards lines, and the writer sends queued Device messages. If the listener
 * ends without a forced disconnection, it raises SerialException; Disconnect closes the port,
 * stops both workers and purges both queues.
 */
namespace SolteNor
{
    using System;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using SolteNor.Helpers;

    internal static class Serial
    {
        /// <summary>
        /// Probe order: each port is tried at 19200 first, then 115200, and the first rate that
        /// returns a matching reply is kept.
        /// </summary>
        private static int[] Baudrates = new int[] { 19200, 115200 };

        public const string DEFAULT_USB_DESCRIPTOR = "alrator";
        const int DEFAULT_ENCODING = 1252;
        /// <summary>
        /// Pause in milliseconds after each pass of the listener and writer loops, so the writer
        /// sends at most one queued message per pass.
        /// </summary>
        const int SERIAL_READER_DELAY = 10;

        /// <summary>
        /// Set by Disconnect and cleared by Connect; when true, SerialListener_Finished does not
        /// raise SerialException.
        /// </summary>
        private static bool _forced_disconnection = false;
        private static BackgroundWorker SerialListener = new BackgroundWorker();
        /// <summary>
        /// One port instance serves every probe, the listener and the writer, so its name, rate and
        /// timeouts are whatever the last probe or Connect set.
        /// </summary>
        private static SerialPort sp = new SerialPort();
        private static BackgroundWorker SerialWriter = new BackgroundWorker();

        /// <summary>
        /// Data from docked drawer is received
        /// </summary>
        public static event EventHandler<string> DeviceMessageReceived;
        /// <summary>
        /// Docked drawer is disconnected
        /// </summary>
        public static event EventHandler SerialDisconnected;

        /// <summary>
        /// Serial port exception
        /// </summary>
        public static event EventHandler SerialException;

        public static void Connect(string comport, int baudrate = 0)
        {
            Logging.Write("Serial.Connect()");
            _forced_disconnection = false;
            // Reset so that IsConnected only becomes 1 below if a probe leaves the port open.
            DeviceStatus.IsConnected = 0;
            try
            {

                sp.Parity = Parity.None;
                sp.DataBits = 8;
                sp.StopBits = StopBits.One;
                sp.Handshake = Handshake.None;

                // Code page 1252 is not built into .NET Core and later; registering this provider
                // lets GetEncoding(1252) return it instead of throwing.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                sp.Encoding = Encoding.GetEncoding(DEFAULT_ENCODING);

                if (comport != null && comport != "")
                {
                    // The return value is not needed, because a successful probe leaves sp open
                    // and the IsOpen check below detects that. A failed probe on a named port
                    // leaves sp closed. The scan below runs only for a blank name, so in that case
                    // Connect returns with nothing started.
                    AlratorDeviceCheck(comport);
                }

                if (comport == null || comport == "")
                {
                    Logging.Write("Serial.Connect() Comport is blank, getting list of connected USB devices from OS");
                    // Ports are probed in the order the OS returns them, and the first that
                    // answers wins. A port that fails is closed before the next one is tried.
                    foreach (string cp in SerialPort.GetPortNames())
                    {

                        if (AlratorDeviceCheck(cp))
                        {
                            Logging.Write("Serial.Connect() Alrator connected");
                            break;
                        }
                    }
                }

                if (sp.IsOpen)
                {
                    // Replaces the 500 ms probe timeout, so the listener's ReadLine now waits up
                    // to 60 s for a line. A longer silence throws, which ends the listener and,
                    // unless the disconnection was forced, raises SerialException.
                    sp.ReadTimeout = 60000;
                    sp.WriteTimeout = 500;
                    DeviceStatus.IsConnected = Convert.ToInt32(sp.IsOpen);
                    SerialListener_Start();
                    SerialWriter_Start();
                }
            }
            catch (Exception ex)
            {
                Logging.Write("Serial.Connect() " + ex.Message);
                DeviceStatus.IsConnected = 0;
            }
        }

        /// <summary>
        /// Check if alrator device is connected at the specified comport
        /// </summary>
        /// <param name="comport"></param>
        /// <returns></returns>
        private static bool AlratorDeviceCheck(string comport)
        {
            bool found = false;

            // PortName cannot be changed while the port is open, so a port left open by an earlier
            // probe or connection is closed first.
            if (sp.IsOpen)     { Logging.Write("AlratorDeviceCheck() sp.close()"); sp.Close(); }            

            sp.PortName = comport;

            // check each baudrate in case comport is already open on the correct baudrate
            foreach (int baudrate in Baudrates)
            {
                try
                {
                    sp.BaudRate = baudrate;
                    sp.ReadTimeout = 500;
                    sp.WriteTimeout = 500;
                    Logging.Write("AlratorDeviceCheck() comport " + comport + " baudrate " + baudrate);

                    sp.Open();
                    if (sp.IsOpen)
                    {
                        Logging.Write("AlratorDeviceCheck() comport open");
                        sp.WriteLine("AFMSMTILL:T:M:P:GST:AFMEND");
                        Logging.Write("AlratorDeviceCheck() GST sent");

                        // Blocks up to the 500 ms ReadTimeout set above. With no reply it throws
                        // TimeoutException, and the catch closes the port and moves on to the next
                        // rate. Example: a device running at 115200 that fails to match at 19200
                        // is found on the second pass.
                        string rx = sp.ReadLine();
                        // this checks for a response STA matching format :T:A:
                        if (rx.Contains(":T:A:P:GST:"))
                        {
                            Logging.Write("AlratorDeviceCheck() got STA response");
                            found = true;
                            // Breaking here leaves the port open at this rate, which Connect
                            // relies on.
                            break;
                        }
                        else
                        {
                            Logging.Write("AlratorDeviceCheck() not an STA response " + rx);
                            sp.Close();
                            Logging.Write("AlratorDeviceCheck() socket closed");
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging.Error("AlratorDeviceCheck() " + ex.Message);
                    sp.Close();
                }
            }
            return found;
        }
            

        public static void Disconnect(bool forced_disconnection = false)
        {
            Logging.Write("Serial.Disconnect()");
            try
            {
                // Stored before the port closes, so SerialListener_Finished, if it runs for this
                // stop, knows whether to stay silent.
                _forced_disconnection = forced_disconnection;
                DeviceStatus.IsConnected = 0;
                // The port closes before the workers are cancelled; both worker loop conditions
                // also test sp.IsOpen.
                sp.Close();
                SerialListener_Stop();
                SerialWriter_Stop();
                DeviceStatus.IsConnected = Convert.ToInt32(sp.IsOpen);

                // Both queues are emptied so that messages from the old session are not sent or
                // handled after a reconnect.
                MessageQueues.PurgeQueue(MessageQueues.Pos);
                MessageQueues.PurgeQueue(MessageQueues.Device);
                Logging.Write("Serial.Disconnect() port closed");
                // Raised with null sender and arguments, and only if the close and the stops did
                // not throw.
                SerialDisconnected?.Invoke(null, null);
            }
            catch (Exception ex)
            {
                Logging.Write("Serial.Disconnect() " + ex.Message);
            }
        }

        /// <summary>
        /// Something bad has happened with the serial connection, attempt to reconnect, using comport of device that has
        /// just disconnected
        /// </summary>
        /// <param name="comport"></param>
        private static void ReconnectAfterException(string comport)
        {
            Logging.Write("ReconnectAfterException()");
            DeviceStatus.IsConnected = 0;

            // Retries with no attempt limit until Connect leaves IsConnected at 1. Each pass calls
            // Disconnect first, which purges the queues and raises SerialDisconnected again.
            while (DeviceStatus.IsConnected == 0)
            {
                Disconnect(forced_disconnection: false);

                try { Connect(comport); }
                catch (Exception ex) { Logging.Error(ex.Message); }

                if (DeviceStatus.IsConnected == 0)
                {
                    Logging.Write("ReconnectAfterException: AppConfig.reconnect_delay_ms=" + AppConfig.reconnect_delay_ms);
                    // Example: with the default file's reconnect_delay_ms=5000, each failed pass
                    // waits 5 s plus the probing time before retrying.
                    Thread.Sleep(AppConfig.reconnect_delay_ms);
                }
            }
        }

        #region Serial writer
        private static void SerialWriter_Start()
        {
            Logging.Write("SerialWriter_Start()");
            try
            {
                // Define worker delegate routine 
                SerialWriter.DoWork += new DoWorkEventHandler(SerialWriter_Write);
                // Define finished /exception delegate routine
                SerialWriter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SerialWriter_Finished);
                // End of worker process routine 
                SerialWriter.WorkerSupportsCancellation = true;

                // RunWorkerAsync throws InvalidOperationException on a busy worker, so if the
                // previous run is still ending after CancelAsync, no new run is started.
                if (SerialWriter.IsBusy != true)
                {
                    SerialWriter.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Error("SerialWriter_Start() " + ex.Message);
            }
        }
        private static void SerialWriter_Stop()
        {
            Logging.Write("SerialWriter_Stop()");
            try
            {
                // Reset (remove) delegate routines to prevent continual triggering when switching event monitoring state
                SerialWriter.DoWork -= new DoWorkEventHandler(SerialWriter_Write);
                // Removing a newly built delegate works because delegates compare equal by target
                // and method, so each Stop undoes one Start. A Start without a matching Stop would
                // add a second handler, and each event would then run it twice.
                SerialWriter.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(SerialWriter_Finished);

                // If process is running and supports cancellation, cancel it
                if (SerialWriter.WorkerSupportsCancellation == true)
                {
                    // CancelAsync only sets CancellationPending, which the loop sees on its next
                    // pass, so Stop returns before the worker has ended.
                    SerialWriter.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Error("SerialWriter_Stop() " + ex.Message);
            }
        }
        private static void SerialWriter_Write(object sender, DoWorkEventArgs e)
        {
            try
            {
                Logging.Write("SerialWriter_Write()");
                Logging.Write("SerialWriter_Write() Sp.IsOpen " + sp.IsOpen);
                Logging.Write("SerialWriter_Write() CancellationPending " + SerialListener.CancellationPending);

                while (!SerialWriter.CancellationPending && sp.IsOpen)
                {
                    if (SerialWriter.CancellationPending == true)
                    {
                        Logging.Write("SerialWriter_Write() set e.Cancel = true");
                        e.Cancel = true;
                    }

                    // Write pending writes to device
                    if (MessageQueues.Device.Count > 0)
                    {
                        string wx = MessageQueues.ReadQueueMessage(MessageQueues.Device);
                        // WriteLine appends sp.NewLine and can throw TimeoutException after the
                        // 500 ms WriteTimeout. The catch then sets IsConnected to 0 and ends the
                        // writer, while the listener keeps running.
                        sp.WriteLine(wx);
                        Logging.Write("SerialWriter_Write() sent " + wx);
                        DeviceStatus.IsConnected = 1;
                    }

                    Thread.Sleep(SERIAL_READER_DELAY);
                }
                // Marks the run as cancelled, so RunWorkerCompletedEventArgs.Cancelled is true
                // whether the loop ended by cancellation or by port closure.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                DeviceStatus.IsConnected = 0;
                e.Cancel = true;
                Logging.Error("SerialWriter_Write() " + ex.Message);
            }
        }
        /// <summary>
        /// Serial writer in finished state 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SerialWriter_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("SerialWriter_Finished()");
            Logging.Write("SerialWriter_Finished() Sp.IsOpen " + sp.IsOpen);
            Logging.Write("SerialWriter_Finished() CancellationPending " + SerialListener.CancellationPending);
        }
        #endregion Serial writer

        #region Serial Listener
        private static void SerialListener_Start()
        {
            Logging.Write("SerialListener_Start()");
            try
            {
                // Define worker delegate routine 
                SerialListener.DoWork += new DoWorkEventHandler(SerialListener_Listen);
                // Define thread to execute if progress is reported 
                SerialListener.ProgressChanged += new ProgressChangedEventHandler(SerialListener_MessageReceived);
                // Define finished /exception delegate routine
                SerialListener.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SerialListener_Finished);
                // Define deive to report progress after each serial read
                SerialListener.WorkerReportsProgress = true;
                // End of worker process routine 
                SerialListener.WorkerSupportsCancellation = true;

                if (SerialListener.IsBusy != true)
                {
                    SerialListener.RunWorkerAsync();
                }
            }
            catch(Exception ex)
            {
                Logging.Error("SerialListener_Start() " + ex.Message);
            }
        }
        private static void SerialListener_Stop()
        {
            Logging.Write("SerialListener_Stop()");
            try
            {
                // Reset (remove) delegate routines to prevent continual triggering when switching event monitoring state
                SerialListener.DoWork -= new DoWorkEventHandler(SerialListener_Listen);
                SerialListener.ProgressChanged -= new ProgressChangedEventHandler(SerialListener_MessageReceived);
                SerialListener.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(SerialListener_Finished);

                // If process is running and supports cancellation, cancel it
                if (SerialListener.WorkerSupportsCancellation == true)
                {
                    SerialListener.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Error("SerialListener_Stop() " + ex.Message);
            }
        }
        /// <summary>
        /// Serial listener busy thread, reads lines from the device until cancelled or the port closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SerialListener_Listen(object sender, DoWorkEventArgs e)
        {
            Logging.Write("SerialListener_Listen()");
            try
            {
                // Each pass blocks in ReadLine until a full line arrives or ReadTimeout expires.
                while (!SerialListener.CancellationPending && sp.IsOpen)
                {
                    if (SerialListener.CancellationPending == true)
                    {
                        e.Cancel = true;
                    }

                    string rx = sp.ReadLine();

                    // Each line is parsed here on the worker thread and then passed on through
                    // ReportProgress. It therefore reaches both MessageParser.ParseDeviceMessage
                    // and the NewPosMessageAvailable broadcast.
                    MessageParser.ParseDeviceMessage(rx);

                    // ReportProgress needs WorkerReportsProgress, which SerialListener_Start sets,
                    // or it throws InvalidOperationException; the line travels as UserState.
                    SerialListener.ReportProgress(0, rx);

                    DeviceStatus.IsConnected = 1;

                    Thread.Sleep(SERIAL_READER_DELAY);
                }
                Logging.Write("SerialListener_Listen() Sp.IsOpen " + sp.IsOpen);
                Logging.Write("SerialListener_Listen() CancellationPending " + SerialListener.CancellationPending);
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // A read timeout or I/O error lands here. IsConnected drops to 0 and the worker
                // ends, which leads to SerialListener_Finished.
                DeviceStatus.IsConnected = 0;
                e.Cancel = true;
                Logging.Error("SerialListener_Listen() " + ex.Message);
            }
            Logging.Write("7");
        }
        private static void SerialListener_MessageReceived(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // ReadLine stops at NewLine, so a trailing carriage return or spaces may remain,
                // and Trim removes them before the broadcast.
                string message_from_pos = e.UserState.ToString().Trim();
                Logging.Write("SerialListener_MessageReceived() received " + message_from_pos);
                
                // Broadcast PosMessage
                MessageParser.NewPosMessageAvailable?.Invoke(null, message_from_pos);
            }
            catch (Exception ex)
            {
                Logging.Write("SerialListener_MessageReceived() " + ex.Message);
            }
        }
        /// <summary>
        /// Serial listener in finished state - either cancelled or a read error/time-out has occurred
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SerialListener_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("SerialListener_Finished()");
            Logging.Write("SerialListener_Finished() Sp.IsOpen " + sp.IsOpen);
            Logging.Write("SerialListener_Finished() CancellationPending " + SerialListener.CancellationPending);

            try
            {
                // Raised when a timeout or read error ends the listener, but not after Disconnect
                // was called with forced_disconnection set to true.
                if (!_forced_disconnection)
                {
                    SerialException?.Invoke(null, null);
                }
            }
            catch(Exception ex)
            {
                Logging.Error("SerialListener_Finished() " + ex.Message);
            }
        }
        #endregion
    }
}

/*
 * Finds the device on a serial port and then drives it through one shared SerialPort and two
 * background workers. The writer sends lines from the Device queue and reopens the port whenever
 * it is closed. The listener reads lines and passes them to MessageParser. Connect sets the line
 * settings, probes ports and baud rates with AlratorDeviceCheck, and starts both workers only when
 * the device answers. The listener's reads and the writer's reprobes hold _port_lock, so they
 * never overlap. Disconnect requests cancellation of both workers and closes the port.
 */
using FTD2XX_NET;
using SolteNor.Helpers;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace SolteNor
{	
	internal static class Serial
	{
		public const string DEFAULT_USB_DESCRIPTOR = "alrator";
		/// <summary>
		/// Code page 1252 becomes available only after Connect registers the code pages provider.
		/// </summary>
		private const int DEFAULT_ENCODING = 1252;
		/// <summary>
		/// Pause in milliseconds after each pass of either worker, so the writer sends at most
		/// about 20 lines per second.
		/// </summary>
		private const int SERIAL_READER_DELAY = 50;
		
		/// <summary>
		/// Tried in this order when no baud rate is given.
		/// </summary>
		private static int[] Baudrates = new int[] { 19200, 115200 };
		
		private static bool _forced_disconnection = false;
		private static bool _comms_error = false;
		private static readonly object _port_lock = new object();
		
		private static System.ComponentModel.BackgroundWorker SerialListener = new System.ComponentModel.BackgroundWorker();
		private static System.ComponentModel.BackgroundWorker SerialWriter = new System.ComponentModel.BackgroundWorker();
		private static SerialPort Sp = new SerialPort();
		
		/// <summary>
		/// Raised only when Connect throws, with a null sender and null arguments.
		/// </summary>
		public static event EventHandler HardwareDisconnected;

		public static void Connect(string comport, int baudrate = 0)
		{
			Logging.Write("Serial.Connect() comport " + comport + " baudrate " + baudrate);
			// Stays 0 unless the probe succeeds and both workers have been started.
			DeviceStatus.IsConnected = 0;

			try
			{			
				Sp.Parity = Parity.None;
				Sp.DataBits = 8;
				Sp.StopBits = StopBits.One;
				Sp.Handshake = Handshake.None;
				// This also bounds the probe in AlratorDeviceCheck: a silent port throws after 500
				// ms and the next baud rate is tried.
				Sp.WriteTimeout = 500;
				Sp.ReadTimeout = 500;

				// Must run before SerialWriter_Start, which sets the port's encoding to code page
				// 1252.
				Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

				if (AlratorDeviceCheck(comport, baudrate))
				{					
					SerialListener_Start();
					SerialWriter_Start();
					DeviceStatus.IsConnected = 1;
				}
			}
			catch(Exception e)
			{
				Logging.Write("Serial.Connect() " + e.Message);
				HardwareDisconnected?.Invoke(null, null);
			}			
		}

		private static bool AlratorDeviceCheck(string comport = "", int baudrate = 0)
		{
			bool st_found = false;		
			string target_comport = comport;

			if (Sp.IsOpen)
			{
				Logging.Write("AlratorDeviceCheck() sp.close()");
                Sp.Close();
			}			

			if (target_comport == "")
			{
				// The port comes from the argument, then the configured st_comport, then the FTDI
				// scan. If all three are empty, no port is tried and false is returned.
				target_comport = AppConfig.comport != "" ? AppConfig.comport : FTDIlib.find_device();
			}
			
			if (target_comport != "")
			{
				Sp.PortName = target_comport;

				// A given rate is the only one tried; 0 tries 19200 and then 115200.
				int[] bauds = baudrate > 0 ? new int[] { baudrate } : Baudrates;

				for (int i = 0; i < bauds.Length; i++)
				{					
					int baud = bauds[i];
					
					try
					{
						Logging.Write("AlratorDeviceCheck() comport " + target_comport + " baudrate " + baud);						

						Sp.BaudRate = baud;
						Sp.Open();

						if (Sp.IsOpen)
						{
							// Sends the probe line and reads one reply line. A reply without the
							// marker below closes the port, and the next rate is tried.
							Sp.WriteLine("AFMSMTILL:T:M:P:GST:AFMEND");
							string rd = Sp.ReadLine();

							if (rd.Contains(":T:A:P:GST:"))
							{
								// The port stays open at this rate for the workers to use.
								st_found = true;
								break;
							}
							else
							{
								Sp.Close();
							}
						}
					}
					catch (Exception e)
					{
						// Open failures and read timeouts land here; the port is closed and the
						// next rate is tried.
						Logging.Error("AlratorDeviceCheck() " + e.Message);

						if (Sp != null && Sp.IsOpen)
						{
							Sp.Close();
						}
					}
				}
			}

			Logging.Write("AlratorDeviceCheck() st_found = " + st_found);

			if (!st_found && Sp.IsOpen)
			{
				Sp.Close();
			}

			return st_found;
		}
		
		public static void Disconnect(bool forced_disconnection = false)
		{
			Logging.Write("Serial.Disconnect()");

			try
			{
                // CancelAsync only sets a flag. Each worker stops at its next loop check, so the
                // IsBusy values logged below may still be true.
                if (SerialListener.IsBusy)
                {
					Logging.Write("SerialListener.CancelAsync()");
                    SerialListener.CancelAsync();
                }

                if (SerialWriter.IsBusy)
                {
					Logging.Write("SerialWriter.CancelAsync()");
                    SerialWriter.CancelAsync();
                }

                Sp.Close();
				
				Logging.Write("Sp.IsOpen = " + Sp.IsOpen);
				Logging.Write("SerialWriter.IsBusy = " + SerialWriter.IsBusy);
				Logging.Write("SerialListener.IsBusy = " + SerialListener.IsBusy);

				DeviceStatus.IsConnected = 0;
			}
			catch (Exception e)
			{
				Logging.Write("Serial.Disconnect() " + e.Message);
			}
		}

		private static void SerialWriter_Start()
		{
			Logging.Write("SerialWriter_Start()");

			try
			{
				Sp.Encoding = Encoding.GetEncoding(DEFAULT_ENCODING);
				// Removing the handler before adding it keeps exactly one handler attached however
				// often Connect runs.
				SerialWriter.DoWork -= new DoWorkEventHandler(SerialWriter_Write);
				SerialWriter.DoWork += new DoWorkEventHandler(SerialWriter_Write);
				SerialWriter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SerialWriter_Completed);
				SerialWriter.WorkerSupportsCancellation = true;

				Logging.Write("SerialWriter.IsBusy = " + SerialWriter.IsBusy);

				// RunWorkerAsync throws while the worker is busy, so a writer that is still
				// running is kept.
				if (!SerialWriter.IsBusy) { SerialWriter.RunWorkerAsync(); }
			}
			catch (Exception e)
			{
				Logging.Error("SerialWriter_Start() " + e.Message);
			}
		}

		private static void SerialWriter_Write(object sender, DoWorkEventArgs e)
		{
			try
			{
				while (!SerialWriter.CancellationPending)
				{
					// With no arguments, the reprobe takes the port from the settings or the FTDI
					// scan and tries both baud rates.
					if (!Sp.IsOpen) { lock (_port_lock) { AlratorDeviceCheck(); } }

					if (Sp.IsOpen)
					{
						if (MessageQueues.Device.Count > 0)
						{
							string q = MessageQueues.ReadQueueMessage(MessageQueues.Device);

							try
							{
								Sp.WriteLine(q);
							}
							catch (Exception ex)
							{
								Logging.Error("SerialWriter_Write() " + ex.Message);
								// The message goes back on the queue and the port is closed, so
								// the writer opens it again above and carries on.
								MessageQueues.PostQueueMessage(MessageQueues.Device, q);
								// Closing under the lock keeps the close from overlapping a
								// listener read.
								lock (_port_lock) { Sp.Close(); }
							}
						}

						Thread.Sleep(SERIAL_READER_DELAY);
					}
					else
					{
						Logging.Write("Wait 3 seconds before trying to connect");
						Thread.Sleep(3000);
					}
				}

				Logging.Write("SerialWriter cancelled");
				e.Cancel = true;
			}
			catch (Exception ex)
			{
				Logging.Error("SerialWriter_Write() " + ex.Message);				
			}

			Logging.Write("SerialWriter_Write() STOPPED ! Sp.IsOpen = " + Sp.IsOpen + " SerialWriter.CancellationPending = " + SerialWriter.CancellationPending);
		}

		private static void SerialWriter_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			Logging.Write("SerialWriter_Completed _comms_error  = " + _comms_error);
		}
		
		private static void SerialListener_Start()
		{
			Logging.Write("SerialListener_Start()");

			try
			{									
                // Removing the handlers before adding them keeps one of each attached however
                // often Connect runs.
                SerialListener.DoWork -= new DoWorkEventHandler(SerialListener_Listen);				
                SerialListener.ProgressChanged -= new ProgressChangedEventHandler(SerialListener_MessageReceived);

				SerialListener.WorkerReportsProgress = true;
				SerialListener.WorkerSupportsCancellation = true;
                SerialListener.DoWork += new DoWorkEventHandler(SerialListener_Listen);                
                SerialListener.ProgressChanged += new ProgressChangedEventHandler(SerialListener_MessageReceived);

				Logging.Write("SerialListener.IsBusy = " + SerialListener.IsBusy);

				if (!SerialListener.IsBusy) { SerialListener.RunWorkerAsync(); }
			}
			catch (Exception e)
			{
				Logging.Error("SerialListener_Start() " + e.Message);
			}
		}

		private static void SerialListener_Listen(object sender, DoWorkEventArgs e)
		{
			try
			{
				while (!SerialListener.CancellationPending && !_comms_error)
				{
					try
					{
						string rd;
						// With the 500 ms ReadTimeout this returns a line or throws within about
						// half a second. Timeouts and reads on a closed port are swallowed below,
						// and the loop carries on.
						lock (_port_lock) { rd = Sp.ReadLine(); }

						// ":STA:" lines go to ProcessSTA on this worker thread and are then
						// reported below like every other line.
						if (rd.Contains(":STA:"))
						{
							MessageParser.ProcessSTA(rd);
						}
						
						// Passes the raw line to SerialListener_MessageReceived through the
						// ProgressChanged event.
						SerialListener.ReportProgress(0, rd);
					}
					catch (Exception) 
					{ 
					}
					
					Thread.Sleep(SERIAL_READER_DELAY);
				}
				
				Logging.Write("SerialListener cancelled");
				e.Cancel = true;
			}
			catch (Exception ex)
			{
				Logging.Error("SerialListener_Listen() " + ex.Message);				
			}

			Logging.Write("SerialListener_Listen() STOPPED ! Sp.IsOpen = " + Sp.IsOpen + " SerialWriter.CancellationPending = " + SerialWriter.CancellationPending);
		}

		private static void SerialListener_MessageReceived(object sender, ProgressChangedEventArgs e)
		{
			try
			{
                // Lines that are empty after trimming are ignored.
                string _message = e.UserState.ToString().Trim();

				if (_message.Length > 0)
				{							
					Logging.Write("SerialListener_MessageReceived() " + _message);

					MessageParser.ParseDeviceMessage(_message);
				}				
			}
			catch (Exception ex)
			{				
				Logging.Write("SerialListener_MessageReceived() " + ex.Message); 
			}
		}
	}
}

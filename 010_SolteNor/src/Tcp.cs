/*
 * Maintains one TCP connection to the device with two BackgroundWorkers. The listener reads bytes,
 * cuts them into header-to-tail frames and reports each frame; the writer drains send_queue onto
 * the same stream. ip_address, port_number and send_queue must be set before Connect, which starts
 * both workers and marks DeviceStatus connected. When either worker finishes, Disconnect closes
 * the stream and client, marks the device disconnected and raises TcpCommsError. Frames containing
 * ":STA:" go to MessageParser.ProcessSTA on the listener thread, and every frame then reaches
 * ParseDeviceMessage through ProgressChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolteNor.Helpers;
using SolteNor.Objects;

namespace SolteNor
{
    internal class Tcp
    {
        internal event System.EventHandler<string> DeviceMessageReceived;
        /// <summary>
        /// Raised by Disconnect with a null sender and null arguments.
        /// </summary>
        internal event System.EventHandler TcpCommsError;

        public string ip_address { get; set; }
        public int port_number { get; set; }
        public Queue<string> send_queue { get; set; }

        private BackgroundWorker listener;
        private BackgroundWorker writer;
        private TcpClient client;
        private NetworkStream stream;

        List<string> receive_buffer = new List<string>();

        /// <summary>
        /// Returns 1 when the socket connects and both workers start, otherwise 0. Connection
        /// failures are logged, not thrown.
        /// </summary>
        internal int Connect()
        {
            int r = 0;
            // All three settings are checked first; the else branches only log which one is
            // missing, and the method returns 0.
            if (ip_address.Length > 0 && port_number > 0 && send_queue != null)
            {
                Logging.Write("TCP.Connect() ipaddr = " + ip_address + " port = " + port_number);
                try
                {
                    this.client = new TcpClient();
                    listener = new BackgroundWorker();
                    writer = new BackgroundWorker();

                    this.client.ReceiveBufferSize = 1024;
                    // TcpClient.Connect is synchronous, so the calling thread blocks until the
                    // connection succeeds or fails.
                    this.client.Connect(ip_address, port_number);
                    if (this.client.Connected)
                    {
                        stream = client.GetStream();

                        listener.WorkerReportsProgress = true;
                        listener.WorkerSupportsCancellation = true;
                        listener.DoWork += new DoWorkEventHandler(TcpListener_DoWork);
                        // ProgressChanged is raised on the synchronization context that
                        // RunWorkerAsync captures. When Connect runs on a UI thread,
                        // TcpListener_NewMessage and its parsing run there, not on the listener
                        // thread.
                        listener.ProgressChanged += new ProgressChangedEventHandler(TcpListener_NewMessage);
                        listener.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TcpListener_Finished);
                        listener.RunWorkerAsync();

                        writer.WorkerSupportsCancellation = true;
                        writer.DoWork += new DoWorkEventHandler(TcpWriter_DoWork);
                        writer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TcpWriter_Finished);
                        writer.RunWorkerAsync();

                        // Set only after both workers have started; Disconnect resets it to 0.
                        DeviceStatus.IsConnected = 1;
                        Logging.Write("DeviceStatus.IsConnected " + DeviceStatus.IsConnected);
                        r = 1;
                    }
                }
                catch (System.Exception ex)
                {
                    Logging.Error("Tcp.Connect() " + ex.Message);
                }
            }
            else if (ip_address.Length == 0)
            {
                Logging.Write("ip address not specified");
            }
            else if (port_number == 0)
            {
                Logging.Write("port number not specified");
            }
            else if (send_queue == null)
            {
                Logging.Write("send queue not specified");
            }
            return r;
        }

        /// <summary>
        /// Called by either worker's completion handler or from outside. With no client it still
        /// resets the status and raises TcpCommsError.
        /// </summary>
        internal void Disconnect()
        {
            Logging.Write("TCP.Disconnect()");
            try
            {
                if (client != null)
                {
                    // The completion handlers are detached before cancelling, so a worker that
                    // completes after this point does not call Disconnect again.
                    listener.DoWork -= new DoWorkEventHandler(TcpListener_DoWork);
                    listener.ProgressChanged -= new ProgressChangedEventHandler(TcpListener_NewMessage);
                    listener.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(TcpListener_Finished);
                    writer.CancelAsync();
                    Logging.Write("tcpWriter.CancelAsync()");
                    writer.DoWork -= new DoWorkEventHandler(TcpWriter_DoWork);
                    writer.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(TcpWriter_Finished);
                    // CancelAsync only sets CancellationPending, which each worker loop reads at
                    // its top, so a listener blocked in stream.Read is not interrupted by it.
                    listener.CancelAsync();
                    Logging.Write("tcp_listener.CancelAsync()");
                    stream.Close();
                    Logging.Write("tcpStream.Close()");
                    client.Close();
                    Logging.Write("tcpClient.Close()");
                }
                DeviceStatus.IsConnected = 0;
                Logging.Write("DeviceStatus.IsConnected " + DeviceStatus.IsConnected);
                TcpCommsError?.Invoke(null, null);
            }
            catch (System.Exception ex)
            {
                Logging.Error("Tcp.Disconnect() " + ex.Message);
            }
        }

        private void TcpListener_DoWork(object sender, DoWorkEventArgs e)
        {
            string buffer_string = "";

            while (client.Connected && !listener.CancellationPending)
            {
                try
                {
                    if (stream.CanRead)
                    {
                        byte[] buffer = new byte[512];
                        int bytes_read = stream.Read(buffer, 0, buffer.Length);
                        // Zero bytes read means the peer closed the connection. Leaving the loop
                        // completes the worker, and TcpListener_Finished then disconnects.
                        if (bytes_read == 0)
                        {
                            break;
                        }
                        // The whole 512-byte array is decoded; because it is newly allocated and
                        // zeroed for each read, the Trim below strips the unused trailing zero
                        // bytes.
                        string dataReceived = Encoding.ASCII.GetString(buffer.ToArray());

                        // A partial frame stays in buffer_string until a later read supplies its
                        // tail.
                        buffer_string += dataReceived.Trim('\0');

                        // Extracts every complete frame now buffered, stopping when either the
                        // header or the tail is missing.
                        while (buffer_string.Contains(MessageDefinitions.MESSAGE_HEADER) && buffer_string.Contains(MessageDefinitions.MESSAGE_TAIL))
                        {
                            int start_position = buffer_string.IndexOf(MessageDefinitions.MESSAGE_HEADER);
                            int end_position = buffer_string.IndexOf(MessageDefinitions.MESSAGE_TAIL);
                            // A tail before the first header closes a frame whose start was lost,
                            // so the text up to and including that tail is discarded. With
                            // "xAFMENDAFMSMTILL…" the first seven characters go.
                            if (end_position < start_position)
                            {
                                buffer_string = buffer_string.Substring(end_position + MessageDefinitions.MESSAGE_TAIL.Length);
                                continue;
                            }
                            // The length runs from the header through the end of the tail. For
                            // "AFMSMTILL:X:AFMEND", start is 0, end is 12, and the length is 12 +
                            // 6 = 18, the whole frame.
                            string trimmed = buffer_string.Substring(start_position, (end_position - start_position) + MessageDefinitions.MESSAGE_TAIL.Length);

                            if (trimmed.Contains(MessageDefinitions.MESSAGE_HEADER) && trimmed.Contains(MessageDefinitions.MESSAGE_TAIL))
                            {
                                if (trimmed.Contains(MessageDefinitions.MESSAGE_SEPERATOR + "STA" + MessageDefinitions.MESSAGE_SEPERATOR))
                                {
                                    //Update the Note Depositor Status
                                    MessageParser.ProcessSTA(trimmed);
                                }
                                // Hands the frame to TcpListener_NewMessage; the STA processing
                                // above has already run on this thread.
                                listener.ReportProgress(0, trimmed);
                                // Replace removes every copy of this frame text from the buffer,
                                // including identical frames that arrived later in the same data.
                                buffer_string = buffer_string.Replace(trimmed, "");
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logging.Error("TcpListener_DoWork() " + ex.Message);
                    // A frame that fails to parse is dropped with the rest of the buffer, so the
                    // frames that follow it are read.
                    buffer_string = "";
                    e.Cancel = true;
                }
                Thread.Sleep(10);
            }
            e.Cancel = true;
        }

        private void TcpListener_NewMessage(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                string msg = e.UserState.ToString();
                Logging.Write("TcpListener_NewMessage() " + msg);
                // Parsing exceptions are logged here and not rethrown.
                MessageParser.ParseDeviceMessage(msg);
            }
            catch (System.Exception ex)
            {
                Logging.Error("TcpListener_NewMessage() " + ex.Message);
            }
        }

        private void TcpListener_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("TcpListener_Finished()");
            Disconnect();
        }

        private void TcpWriter_DoWork(object sender, DoWorkEventArgs e)
        {
            while (client.Connected && !writer.CancellationPending)
            {
                // One read every 50 ms means at most about twenty messages are written per second.
                string message = MessageQueues.ReadQueueMessage(send_queue);

                // Only text containing both header and tail is written, so unframed bodies taken
                // from the queue are not sent.
                if (stream.CanWrite && message.Length > 0 && message.Contains(MessageDefinitions.MESSAGE_HEADER) && message.Contains(MessageDefinitions.MESSAGE_TAIL))
                {
                    byte[] data_to_send = Encoding.ASCII.GetBytes(message);

                    try
                    {
                        stream.Write(data_to_send, 0, data_to_send.Length);

                        Logging.Write("TcpWriter_DoWork() " + message);
                    }
                    catch (System.Exception ex)
                    {
                        Logging.Error("TcpWriter_DoWork() " + ex.Message);
                        e.Cancel = true;
                    }
                }
                Thread.Sleep(50);
            }
            e.Cancel = true;
        }

        private void TcpWriter_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("TcpWriter_Finished()");
            Disconnect();
        }
    }
}

/*
 * Wraps one TcpClient connection in two background workers. The listener reads single bytes until
 * a complete AFMSMTILL…AFMEND frame has built up and then raises DeviceMessageReceived; the writer
 * polls send_queue every 50 ms and writes framed messages. The caller must set ip_address,
 * port_number and send_queue before Connect. When either worker's loop ends, its completion
 * handler calls Disconnect, which closes the stream and client, marks DeviceStatus as disconnected
 * and raises TcpCommsError.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using System.Text;
using SolteNor.Helpers;
using SolteNor.Objects;

namespace SolteNor
{
    class Tcp
    {
        public string ip_address { get; set; }
        public int port_number { get; set; }
        public Queue<string> send_queue { get; set; }
        /// <summary>
        /// Raised with each complete received frame, including its header and tail.
        /// </summary>
        internal event EventHandler<string> DeviceMessageReceived; // pass packet to app api
        internal event EventHandler TcpCommsError;

        private BackgroundWorker listener;
        private BackgroundWorker writer;
        private TcpClient client;
        private NetworkStream stream;
        private List<string> receive_buffer = new List<string>();
        internal int Connect()
        {
            int connected = 0;
            // ip_address must not be null, since its Length is read. A missing address, zero port
            // or missing queue returns 0, with the first such missing setting logged.
            if (ip_address.Length > 0 && port_number > 0 && send_queue != null)
            {
                Logging.Write("TCP.Connect(" + ip_address + ")");
                try
                {
                    client = new TcpClient();
                    listener = new BackgroundWorker();
                    writer = new BackgroundWorker();

                    client.ReceiveBufferSize = 1024;
                    // Connect blocks until the link is up or throws; a failure is logged and 0 is
                    // returned, and the workers are never started.
                    client.Connect(ip_address, port_number);
                    Logging.Write("tcpClient.Connect port" + port_number.ToString());
                    if (client.Connected)
                    {
                        stream = client.GetStream();
                        Logging.Write("tcpClient.GetStream()");

                        listener.WorkerReportsProgress = true;
                        listener.WorkerSupportsCancellation = true;
                        listener.DoWork += new DoWorkEventHandler(TcpListener_DoWork);
                        // The listener hands frames out through ReportProgress, so
                        // DeviceMessageReceived is raised from the ProgressChanged handler rather
                        // than directly from the read loop.
                        listener.ProgressChanged += new ProgressChangedEventHandler(TcpListener_NewMessage);
                        listener.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TcpListener_Finished);
                        listener.RunWorkerAsync();
                        Logging.Write("tcp_listener.RunWorkerAsync()");

                        writer.WorkerSupportsCancellation = true;
                        writer.DoWork += new DoWorkEventHandler(TcpWriter_DoWork);
                        writer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TcpWriter_Finished);
                        writer.RunWorkerAsync();
                        Logging.Write("tcpWriter.RunWorkerAsync()");

                        connected = 1;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(ex.Message);
                }
            }
            else
            {
                if (ip_address.Length == 0) Logging.Write("ip address not specified");
                else if (port_number == 0) Logging.Write("port number not specified");
                else if (send_queue == null) Logging.Write("send queue not specified");
            }
            return connected;
        }

        internal void Disconnect()
        {
            Logging.Write("TCP.Disconnect()");
            try
            {
                // Removing handlers with new delegates works because delegates compare equal by
                // target and method. With the completion handlers removed, a worker that ends
                // after this point does not call Disconnect again.
                if (client.Connected)
                {
                    listener.DoWork -= new DoWorkEventHandler(TcpListener_DoWork);
                    listener.ProgressChanged -= new ProgressChangedEventHandler(TcpListener_NewMessage);
                    listener.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(TcpListener_Finished);

                    writer.CancelAsync();
                    Logging.Write("tcpWriter.CancelAsync()");
                    writer.DoWork -= new DoWorkEventHandler(TcpWriter_DoWork);
                    writer.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(TcpWriter_Finished);

                    listener.CancelAsync();
                    Logging.Write("tcp_listener.CancelAsync()");

                    // Closing the stream makes a Read that is blocked in the listener fail, so its
                    // loop can see the closed client and end.
                    stream.Close();
                    Logging.Write("tcpStream.Close()");
                    client.Close();
                    Logging.Write("tcpClient.Close()");
                }
                // These lines run even when the client was already disconnected, so every call
                // resets the status and raises TcpCommsError with a null sender and null args.
                DeviceStatus.IsConnected = 0;
                Logging.Write("DeviceStatus.IsConnected " + DeviceStatus.IsConnected.ToString());
                TcpCommsError?.Invoke(null, null);
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message);
            }
        }

        private void TcpListener_DoWork(object sender, DoWorkEventArgs e)
        {
            Logging.Write("TcpListener_DoWork()");
            List<byte> buff = new List<byte>();
            while (client.Connected && !listener.CancellationPending)
            {
                try
                {
                    if (stream.CanRead)
                    {
                        // Reading one byte at a time means no bytes after AFMEND are pulled into a
                        // frame; the check for both markers runs after each byte.
                        byte[] buffer = new byte[1];
                        int read = stream.Read(buffer, 0, buffer.Length);
                        // A read of 0 bytes means the remote end closed the connection; the loop
                        // ends and the completion handler calls Disconnect.
                        if (read == 0) break;
                        buff.Add(buffer[0]);
                        string msg = Encoding.ASCII.GetString(buff.ToArray());
                        // Bytes that arrive before the header stay at the front of the frame,
                        // because the buffer is cleared only after a match.
                        if (msg.Contains("AFMSMTILL") && msg.Contains("AFMEND"))
                        {
                            Logging.Write(msg);
                            listener.ReportProgress(0, msg);
                            buff.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(ex.Message);
                    // Setting Cancel only marks the result; the loop continues while the client
                    // stays connected and no cancellation is pending.
                    e.Cancel = true;
                }
                // The pause follows every byte, so a 100-byte frame takes at least 5 seconds to
                // build up.
                Thread.Sleep(50);
            }
            e.Cancel = true;
        }

        private void TcpListener_NewMessage(object sender, ProgressChangedEventArgs e)
        {
            Logging.Write("TcpListener_NewMessage()");
            try
            {
                string message = e.UserState.ToString();
                // The sender passed is the boxed integer 0, not this object.
                DeviceMessageReceived?.Invoke(0, message);
            }
            catch (Exception x)
            {
                Logging.Error(x.Message);
            }
        }

        private void TcpListener_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("TcpListener_Finished()");
            Disconnect();
        }

        private void TcpWriter_DoWork(object sender, DoWorkEventArgs e)
        {
            Logging.Write("TcpWriter_DoWork()");
            while (client.Connected && !writer.CancellationPending)
            {
                // The result must not be null, since its Length is read. Strings lacking either
                // marker, such as bodies built without a header and tail, are not written.
                var message = MessageQueues.ReadQueueMessage(send_queue);
                if (stream.CanWrite && message.Length > 0 && message.Contains("AFMSMTILL") && message.Contains("AFMEND"))
                {
                    Byte[] data = Encoding.ASCII.GetBytes(message);
                    try
                    {
                        stream.Write(data, 0, data.Length);
                        Logging.Write("steam.write " + message);
                    }
                    catch (Exception ex)
                    {
                        Logging.Error(ex.Message);
                        e.Cancel = true;
                    }
                }
                Thread.Sleep(50);
            }
            // Setting Cancel marks the run as cancelled, and TcpWriter_Finished then calls
            // Disconnect unless its handler has been removed.
            e.Cancel = true;
        }

        private void TcpWriter_Finished(object sender, RunWorkerCompletedEventArgs e)
        {
            Logging.Write("TcpWriter_Finished()");
            Disconnect();
        }
    }
}

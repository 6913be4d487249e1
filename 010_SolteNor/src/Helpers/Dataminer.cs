/*
 * Keeps a TCP link to a remote endpoint and relays framed messages in both directions. Connect
 * opens the socket and starts two BackgroundWorker loops. The reader gathers incoming bytes, cuts
 * out each frame running from AFMSMTILL through AFMEND, and passes it through ReportProgress and
 * Reader_NewMessage to the Device queue. The writer polls the Dataminer queue and sends any framed
 * message it finds. Both loops run until the socket drops or cancellation is requested, and each
 * calls Disconnect on exit, which unhooks the handlers, cancels both workers and closes the stream
 * and client.
 */
using SolteNor.Controllers;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;

namespace SolteNor.Helpers
{
    internal class Dataminer
    {
        List<string> receive_buffer = new List<string>();
        BackgroundWorker _listener;
        BackgroundWorker _writer;

        /// <summary>
        /// Empty means Connect attempts nothing; Connect overwrites this and _port on every call.
        /// </summary>
        string _ip_address = "";
        int _port = 8087;

        /// <summary>
        /// Set in Connect and then read by both worker threads and by Disconnect, so Connect must
        /// succeed before either loop starts.
        /// </summary>
        TcpClient  _tcp_client;
        NetworkStream _net_stream;

        internal void Connect(string ip_address, int port_number)
        {
            Logging.Write("***** Dataminer.Connect() *****");
            _ip_address = ip_address;
            _port = port_number;

            // An empty address skips everything, leaving any client from an earlier call in place.
            if (_ip_address != "" )
            {
                try
                {
                    _tcp_client = new TcpClient();
                    _tcp_client.ReceiveBufferSize = 1024;

                    // The workers are created once and reused across reconnects; only the socket
                    // is new on each call.
                    if (_listener == null)
                    {
                        _listener = new BackgroundWorker();
                    }

                    if (_writer == null)
                    {
                        _writer = new BackgroundWorker();
                    }

                    // A freshly created TcpClient is not yet connected, so this always reaches the
                    // blocking Connect call, which throws on failure into the catch below.
                    if (!_tcp_client.Connected)
                    {
                        _tcp_client.Connect(_ip_address, _port);
                        Logging.Write("Dataminer.Connect ip address " + _ip_address + " port " + _port.ToString());
                    }

                    // ReportProgress throws unless WorkerReportsProgress is set, and CancelAsync
                    // throws unless WorkerSupportsCancellation is set, so both flags are set
                    // before starting.
                    if (_tcp_client.Connected)
                    {
                        Logging.Write("Dataminer.Connect()");
                        _net_stream = _tcp_client.GetStream();

                        _listener.WorkerReportsProgress = true;
                        _listener.WorkerSupportsCancellation = true;
                        _listener.DoWork += new DoWorkEventHandler(Reader_DoWork);
                        _listener.ProgressChanged += new ProgressChangedEventHandler(Reader_NewMessage);
                        _listener.RunWorkerAsync();


                        _writer.WorkerSupportsCancellation = true;
                        _writer.DoWork += new DoWorkEventHandler(Writer_DoWork);
                        _writer.RunWorkerAsync();
                    }
                }
                catch (Exception e)
                {
                    // A failed connect is only logged; the workers are then left unstarted.
                    Logging.Error("Dataminer.Connect() " + e.Message);
                }
            }
        }

        /// <summary>
        /// Called by outside callers and also at the end of each worker loop, so it can run more
        /// than once for one connection, guarded only by the null check on _tcp_client.
        /// </summary>
        internal void Disconnect()
        {
            Logging.Write("Dataminer.Disconnect()");
            try
            {
                if (_tcp_client != null)
                {
                    // Removing with new delegate instances works because delegate equality
                    // compares target and method; unhooking keeps the next Connect from adding a
                    // second copy of each handler.
                    _listener.DoWork -= new DoWorkEventHandler(Reader_DoWork);
                    _listener.ProgressChanged -= new ProgressChangedEventHandler(Reader_NewMessage);
                    // CancelAsync only sets CancellationPending; each loop sees it on its next
                    // pass, and a reader waiting in Read is released only when the stream is
                    // closed below.
                    _listener.CancelAsync();
                    Logging.Write("_listener.CancelAsync()");

                    _writer.DoWork -= new DoWorkEventHandler(Writer_DoWork);
                    _writer.CancelAsync();
                    Logging.Write("_writer.CancelAsync()");

                    _net_stream.Close();
                    Logging.Write("_net_stream.Close()");

                    _tcp_client.Close();
                    Logging.Write("_tcp_client.Close()");
                }
            }
            catch (Exception e)
            {
                Logging.Error("Dataminer.Disconnect() " + e.Message);
            }
        }

        private void Reader_DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds text across reads, so a frame split over several reads is joined before it is
            // cut out.
            string full_message = "";

            while (_tcp_client.Connected && !_listener.CancellationPending)
            {
                try
                {
                    if (_tcp_client.Connected)
                    {
                        if (_net_stream.CanRead)
                        {
                            byte[] bytes = new byte[512];
                            // Read blocks until data arrives; a count of 0 means the remote side
                            // closed the connection, which ends the loop.
                            int count = _net_stream.Read(bytes, 0, bytes.Length);
                            if (count == 0)
                            {
                                break;
                            }
                            // The whole 512-byte array is decoded, but it is new on each pass, so
                            // its unused tail is NUL characters, which Trim('\0') strips before
                            // appending.
                            string recv_message = Encoding.ASCII.GetString(bytes.ToArray());
                            full_message += recv_message.Trim('\0');
                            // Example: with "ab" + frame + "AFMSMTILL:T" buffered, the frame is
                            // reported and removed, leaving "abAFMSMTILL:T"; the loop then stops
                            // because AFMEND is gone, and the partial frame waits for the next
                            // read. Text before a start marker stays in the buffer.
                            while (full_message.Contains("AFMSMTILL") && full_message.Contains("AFMEND"))
                            {
                                int pos = full_message.IndexOf("AFMSMTILL");
                                int endpos = full_message.IndexOf("AFMEND", pos);
                                // AFMEND appears only before the first AFMSMTILL, so no complete
                                // frame exists yet; wait for more data.
                                if (endpos < 0)
                                {
                                    break;
                                }
                                // The length includes the end marker: pos 2 and endpos 20 give 20
                                // - 2 + 6 = 24 characters, ending on the final D.
                                string isolated_message = full_message.Substring(pos, (endpos - pos + "AFMEND".Length));
                                if (isolated_message.Contains("AFMSMTILL") && isolated_message.Contains("AFMEND"))
                                {
                                    // Raises ProgressChanged, so Reader_NewMessage runs on the
                                    // worker's captured synchronization context, or on the thread
                                    // pool if there is none.
                                    _listener.ReportProgress(0, isolated_message);
                                    // Replace removes every copy of this frame, so identical
                                    // frames already in the buffer are dropped after a single
                                    // report.
                                    full_message = full_message.Replace(isolated_message, "");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error("Dataminer.Reader_DoWork() " + ex.Message);
                    // Setting e.Cancel does not leave the loop; it keeps running while the socket
                    // is connected and no cancel is pending.
                    e.Cancel = true;
                }

                Thread.Sleep(10);

            }
            // Reached on disconnect, cancellation or a zero-byte read; teardown follows.
            e.Cancel = true;
            this.Disconnect();
        }

        private void Reader_NewMessage(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                string message = e.UserState.ToString();
                Logging.Write("Dataminer.Reader_NewMessage() " + message);
                SendToDevice(message);
            }
            catch (Exception ex)
            {
                Logging.Error("Dataminer.Reader_NewMessage() " + ex.Message);
            }
        }

        private void SendToDevice(string message)
        {
            // Frames from the remote side go to the Device queue, the same queue
            // ParseDeviceMessage reposts some device frames to.
            MessageQueues.PostQueueMessage(MessageQueues.Device, message);
            Logging.Write("Dataminer.SendToDevice() " + message);
        }

        private void Writer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polls the Dataminer queue, which MessageParser.SendToDataminer fills, every 50 ms.
            while (_tcp_client.Connected && !_writer.CancellationPending)
            {
                // Returns "" when the queue is empty, which the length test below skips.
                string message = MessageQueues.ReadQueueMessage(MessageQueues.Dataminer);

                if (_net_stream.CanWrite && message.Length > 0)
                {
                    // Only framed text is written; a dequeued message lacking either marker is
                    // dropped.
                    if (message.Contains("AFMSMTILL") && message.Contains("AFMEND"))
                    {
                        // ASCII encoding writes any non-ASCII character as '?'.
                        byte[] bytes = Encoding.ASCII.GetBytes(message);
                        try
                        {
                            _net_stream.Write(bytes, 0, bytes.Length);
                            Logging.Write("Dataminer.Writer_DoWork() " + message);
                        }
                        catch (Exception ex)
                        {
                            Logging.Error("Dataminer.Writer_DoWork() " + ex.Message);
                            e.Cancel = true;
                        }
                    }
                }
                Thread.Sleep(50);
            }
            e.Cancel = true;
            this.Disconnect();

        }

   
    }
}

/*
 * Sends a .bin firmware image to a device over UDP port 2000, using an 8-byte header on every
 * packet. Download runs fixed steps: read the file, open the socket, start a listener thread and
 * wait for a Query reply. It then switches the device to its RAM loader with Run, streams the
 * image with DownloadFlash and finally sends Reboot. The listener decodes each reply into the
 * shared LastResponse field, and each sending step polls that field, clearing it before every
 * send. Failures surface as exceptions that Download maps to negative exit codes.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SolteNor.Helpers
{
    internal static class RabbitDownloader
    {
        const Int32 UDP_FW_DOWNLOAD_PORT = 2000;
        const Int32 MAX_NUM_RETRIES = 3; //magic number retries amount
        const Int32 MAX_PAYLOAD_SIZE = 1024;
        const string BIN_FILE_EXT = ".bin";
        /// <summary>
        /// Set once per Download call and shared by every method below and by the listener thread.
        /// </summary>
        static string? BinFilePath;
        static string? IPaddress;
        static byte[]? BinFile;

        static UdpClient? udp_client;
        static BackgroundWorker? bgwUDP;
        /// <summary>
        /// Written by the listener thread and polled and cleared by the sending thread. Null means
        /// no reply has arrived since the last send.
        /// </summary>
        static UdpDataPackage? LastResponse;

        #region "Events

        public static event EventHandler<Int32>? FWDownload_Progress;
        public static event EventHandler<Int32>? FWDownload_Started;

        #endregion

        #region Exit Codes
        private enum ExitErrors
        {
            SUCCESS = 0,
            UNKNOWN = -1,
            FILE_NOT_FOUND = -2,
            DOWNLOADING_FIRMWARE = -3,
            MISSING_FILE_PARAMETER = -4,
            MISSING_IP_PARAMETER = -5,
            TIMEOUT = -6
        }
        #endregion

        #region Rabbit2000FWDownloader Structures
        public enum FWCommands
        {
            Query = 0x1,
            DownloadRam = 0x2,
            XmemSize = 0x3,
            DownloadFlash = 0x4,
            Run = 0x5,
            Reboot = 0x6,
            SetIp = 0x7,
            SetSpecificIp = 0x8,
            GetUserBlock = 0x9,
            Null = 0x7f
        }

        public enum Status
        {
            NotRecevied = -1,	////////////////// Code added in order to assist c# UDP events 
            Null = 0,
            //(uint8_t)0x0
            NeedCode,           //(uint8_t)0x00000001
            HasCode,            //(uint8_t)0x00000002
            RamCode,            //(uint8_t)0x00000003
            NoMem,              //(uint8_t)0x00000004
            Reboot,             //(uint8_t)0x00000005
            Ack,                //(uint8_t)0x00000006
            Nack,               //(uint8_t)0x00000007
            Sequence,           //(uint8_t)0x00000008
            RamCodeInXmem,      //(uint8_t)0x00000009
            Frag               //(uint8_t)0x0000000a
        };

        /// <summary>
        /// Decoded reply in the layout BuildPacket writes: byte 0 command, byte 1 status, bytes 2
        /// to 3 payload length, bytes 4 to 7 address, then data.
        /// </summary>
        public class UdpDataPackage
        {
            public Byte Command;
            public Byte Status;
            public Int16 PayloadLength;
            public Int32 Address;
            public Byte[]? Data;
        }

        #endregion
        #region Static Methods

        /// <summary>
        /// Returns 99 without acting when either argument is null or empty, or the name lacks
        /// ".bin" anywhere in it. On success it waits 15 s, then returns 0. Any exception is turned
        /// into an ExitErrors value by ProcessExceptions.
        /// </summary>
        public static Int32 Download(string ip, string fname)
        {
            Int32 ExitResult = 99;

            if (ip != null && ip.Length > 0 && fname != null && fname.Length > 0 && fname.Contains(BIN_FILE_EXT))
            {
                try
                {
                    BinFilePath = fname;
                    IPaddress = ip;

                    // The order matters: OpenUDPcomms needs IPaddress set above, and DownloadFW
                    // needs BinFile loaded by OpenBinFile.
                    OpenBinFile();
                    OpenUDPcomms();
                    DownloadFW();

                    ExitResult = (Int32)ExitErrors.SUCCESS;
                    Thread.Sleep(15000);
                }
                catch (Exception ex)
                {
                    ExitResult = (Int32)ProcessExceptions(ex);
                }
            }

            return ExitResult;
        }

        /// <summary>
        /// Reads the whole image into memory. An empty path throws ArgumentNullException and a
        /// missing file throws FileNotFoundException.
        /// </summary>
        private static void OpenBinFile()
        {
            Logging.Write("OpenBinFile");
            if (BinFilePath == "")
            {
                throw new ArgumentNullException();
            }

            if (File.Exists(BinFilePath))
            {
                BinFile = File.ReadAllBytes(BinFilePath);
                Logging.Write($" * Firmware File: {BinFilePath} ({BinFile.Length} Bytes)");
            }
            else
            {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// Connect fixes the remote end point, so later Send calls need no address. The listener
        /// starts before the first Query so that replies are decoded while WaitForStatus polls.
        /// </summary>
        private static void OpenUDPcomms()
        {
            Logging.Write("OpenUDPcomms");
            LastResponse = null;
            udp_client = new UdpClient();
            bgwUDP = new BackgroundWorker();
            bgwUDP.WorkerSupportsCancellation = true;
            bgwUDP.WorkerReportsProgress = true;
            bgwUDP.DoWork += Bgw_DoWork;

            IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(IPaddress!), UDP_FW_DOWNLOAD_PORT);

            udp_client.Connect(ipEndPoint);
            bgwUDP.RunWorkerAsync();

            WaitForStatus(Status.RamCodeInXmem);
        }
        /// <summary>
        /// Sends a Query and polls LastResponse every 200 ms until its status equals AwaitStatus.
        /// After six polls (about 1.2 s) the Query is re-sent. After the fourth re-send and one
        /// more poll, a TimeoutException is thrown, about 25 polls or 5 s in all. A reply with
        /// another status does not end the wait.
        /// </summary>
        private static void WaitForStatus(Status AwaitStatus)
        {
            Logging.Write("WaitForStatus");
            int sleepLoop = 0, requestCounts = 0;

            byte[] Packet = BuildPacket((Byte)FWCommands.Query);
            SendPacket(Packet);

            while (LastResponse == null || LastResponse.Status != (Byte)AwaitStatus)
            {
                Logging.Write($"inside wait loop");
                if (sleepLoop > 5)
                {
                    Logging.Write("sleeploop > 5");
                    SendPacket(Packet);
                    sleepLoop = 0;
                    requestCounts++;
                }
                sleepLoop++;
                Logging.Write($"sleepLoop {sleepLoop}");
                Thread.Sleep(200);

                if (requestCounts > MAX_NUM_RETRIES)
                {
                    Logging.Write($"requestCounts {requestCounts} MAX_NUM_RETRIES {MAX_NUM_RETRIES}");
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// WaitForStatus sends a fresh Query and waits for a reply reporting RamCode, the status
        /// ParseResponse logs as the RAM loader running.
        /// </summary>
        private static void EnableProgrammingMode()
        {
            Logging.Write($"EnableProgrammingMode");
            SendPacket(BuildPacket((Byte)FWCommands.Run));
            WaitForStatus(Status.RamCode);
        }

        private static void DownloadFW()
        {
            Logging.Write($"DownloadFW");
            int actualSize = 0;
            Stopwatch sw = new Stopwatch();
            int PacketCounter = 0;
            // Used only for the progress log: a 2500-byte file gives 2500 / 1024 = 2.44, rounded
            // up to 3.
            Int32 totalPackets = (Convert.ToInt32(Math.Ceiling((Double)(BinFile!.Length / 1024F))));

            EnableProgrammingMode();

            sw.Start();

            while (actualSize < BinFile.Length)
            {
                Int16 size = 0;
                int retryCounter = 0;

                // Each chunk is MAX_PAYLOAD_SIZE bytes unless fewer remain, and its address is its
                // offset in the file. For 2500 bytes the chunks are 1024, 1024 and 452 bytes, at
                // addresses 0, 1024 and 2048.
                size = (Int16)(BinFile.Length - MAX_PAYLOAD_SIZE > actualSize ? MAX_PAYLOAD_SIZE : (Int16)(BinFile.Length - actualSize)); //We just right a packet with a max of 1024 or the rest of the file, cool aye :)

                byte[] buffer = new byte[size];
                Array.Copy(BinFile, actualSize, buffer, 0, size);

                Byte[] Packet = BuildPacket((Byte)FWCommands.DownloadFlash, 0, size, actualSize, buffer);
                SendPacket(Packet);

                // This busy-waits for an Ack to this DownloadFlash. A Nack, or no Ack within about
                // 1.2 s (as in WaitForStatus), re-sends the chunk and counts as a retry.
                Stopwatch replyTimer = Stopwatch.StartNew();
                while (LastResponse == null || LastResponse.Command != (Byte)FWCommands.DownloadFlash || LastResponse.Status != (Byte)Status.Ack)
                {
                    if ((LastResponse != null && LastResponse.Status == (Byte)Status.Nack) || replyTimer.ElapsedMilliseconds > 1200)
                    {
                        // SendPacket clears LastResponse, so each Nack is counted only once.
                        SendPacket(Packet);
                        replyTimer.Restart();

                        retryCounter++;
                    }

                    // This trips on the fourth re-send of one chunk. Download then returns
                    // DOWNLOADING_FIRMWARE, unless RebootRabbit times out first, in which case it
                    // returns TIMEOUT.
                    if (retryCounter > MAX_NUM_RETRIES) //4 NACK retries lets just reset the E-Box
                    {
                        Logging.Write($"ERROR: Maximum number of NAK responses for a package reached - retryCounter {retryCounter}");
                        RebootRabbit();
                        throw new OperationCanceledException();
                    }

                    Thread.Sleep(1);
                }

                // The offset advances only after an Ack for DownloadFlash, so no chunk is skipped.
                actualSize += size;
                PacketCounter++;

                Logging.Write($"{PacketCounter} of {totalPackets} packets sent");
            }

            // If this reboot times out, Download returns TIMEOUT even though every chunk was
            // acknowledged.
            RebootRabbit();
            sw.Stop();

            Logging.Write($" * Firmware Downloaded - Time elapsed: {sw.ElapsedMilliseconds / 1000}s");

        }

        /// <summary>
        /// Relies on udp_client and the listener set up by OpenUDPcomms. It re-sends every three
        /// polls of 500 ms and throws TimeoutException after the fourth re-send, about 6.5 s in
        /// all, unless a reply with Reboot status arrives.
        /// </summary>
        public static void RebootRabbit()
        {
            int requestCounts = 0, sleepLoop = 0;
            byte[] Packet = BuildPacket((Byte)FWCommands.Reboot);
            SendPacket(Packet);

            Logging.Write($" * Reboot command sent to AlraTor...");
            while (LastResponse == null || LastResponse.Status != (Byte)Status.Reboot)
            {
                if (sleepLoop > 2)
                {
                    SendPacket(Packet);
                    sleepLoop = 0;
                    requestCounts++;
                }
                sleepLoop++;

                Thread.Sleep(500);

                if (requestCounts > MAX_NUM_RETRIES)
                {
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// The length and address use the machine's byte order from BitConverter, and Data is
        /// appended only when PayloadLength is positive. With all defaults, as for Query, the
        /// packet is exactly 8 bytes.
        /// </summary>
        private static Byte[] BuildPacket(Byte Command, Byte Status = 0, Int16 PayloadLength = 0, Int32 Address = 0, Byte[]? Data = null)
        {
            List<Byte> newPacket = new List<Byte>();

            newPacket.Add(Command);
            newPacket.Add(Status);
            newPacket.AddRange(BitConverter.GetBytes(PayloadLength));
            newPacket.AddRange(BitConverter.GetBytes(Address));

            if (PayloadLength > 0)
            {
                newPacket.AddRange(Data!);
            }

            return newPacket.ToArray();
        }

        private static void SendPacket(Byte[]? Packet)
        {
            // Clearing before sending makes every wait loop look only at replies that arrive after
            // this packet.
            LastResponse = null;

            if (Packet!.Length != 0)
            {
                udp_client!.Send(Packet, Packet.Length);

                Logging.Write($"Packet sent...");
            }
        }

        #endregion

        #region Methods

        private static void Bgw_DoWork(object? sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "UDP Downloader Listener Thread";

            // Receive blocks until a datagram arrives, so cancellation is noticed only between
            // datagrams. Datagrams from any address other than the device are ignored, and receive
            // or parse errors are logged while the loop continues.
            while (!bgwUDP!.CancellationPending && udp_client != null && !bgwUDP.CancellationPending)
            {
                try
                {
                    IPEndPoint fromEP = new IPEndPoint(IPAddress.Parse("0.0.0.0"), UDP_FW_DOWNLOAD_PORT);
                    var receivedResults = udp_client.Receive(ref fromEP);

                    if (receivedResults.Length != 0 && fromEP.Address.Equals(IPAddress.Parse(IPaddress!)))
                    {
                        ParseResponse(receivedResults);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Write("ERROR: Exception on listener: " + ex);
                }
            }
            e.Cancel = true;
        }

        private static void ParseResponse(Byte[] data)
        {
            ExtractPackage(data);

            // The payload is decoded as ASCII only for logging. The switch changes no state, since
            // ExtractPackage has already set LastResponse.
            var Payload = Encoding.ASCII.GetString(LastResponse!.Data!);

            switch (LastResponse.Command)
            {
                case (Byte)FWCommands.Query:
                    if (LastResponse.Status == (Byte)Status.RamCodeInXmem)
                    {
                        Logging.Write($" * AlraTor Detected: " + Payload);
                    }
                    else if (LastResponse.Status == (Byte)Status.RamCode)
                    {
                        Logging.Write($" * RAM Loader Running: " + Payload);
                    }

                    break;

                case (Byte)FWCommands.Reboot:
                    if (LastResponse.Status == (Byte)Status.Reboot)
                    {
                        Logging.Write($" * AlraTor Rebooting detected... " + Payload);
                    }
                    break;

                default:
                    break;
            }
        }

        private static void ExtractPackage(Byte[] data)
        {
            UdpDataPackage newPackage = new UdpDataPackage()
            {
                Command = data[0],
                Status = data[1],
                PayloadLength = BitConverter.ToInt16(data, 2),
                Address = BitConverter.ToInt32(data, 4)
            };

            newPackage.Data = new byte[newPackage.PayloadLength];

            // Data ends up as every byte after the 8-byte header, whatever PayloadLength says.
            newPackage.Data = data.Skip<Byte>(8).ToArray();

            // Each reply replaces the previous one with no queue, so pollers only ever see the
            // latest reply.
            LastResponse = newPackage;
        }

        /// <summary>
        /// Matches exact types only, so a subclass of any of these exceptions falls through to
        /// UNKNOWN.
        /// </summary>
        private static ExitErrors ProcessExceptions(Exception ex)
        {
            var ExceptionType = ex.GetType();

            if (ExceptionType == typeof(TimeoutException))
            {
                Logging.Write($"ERROR: Timeout reached when trying to get responses from AlraTor");
                return ExitErrors.TIMEOUT;
            }
            else if (ExceptionType == typeof(FileNotFoundException))
            {
                Logging.Write($"ERROR: We could not find the firmware file: " + BinFilePath);
                return ExitErrors.FILE_NOT_FOUND;
            }
            else if (ExceptionType == typeof(ArgumentNullException))
            {
                Logging.Write($"ERROR: Missing aguments");
                if (BinFilePath != "")
                {
                    return ExitErrors.MISSING_FILE_PARAMETER;
                }
                else if (IPaddress != "")
                {
                    return ExitErrors.MISSING_IP_PARAMETER;
                }
            }
            else if (ExceptionType == typeof(OperationCanceledException))
            {
                Logging.Write($"ERROR: Firmware could not be uploaded");
                return ExitErrors.DOWNLOADING_FIRMWARE;
            }

            Logging.Write("ERROR: Unknown Exception: " + ex);
            return ExitErrors.UNKNOWN;
        }

        #endregion
    }
}

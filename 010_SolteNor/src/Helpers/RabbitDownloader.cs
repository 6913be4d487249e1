/*
 * Downloads a .bin firmware image to a device over UDP port 2000. Download stores the address and
 * path in static fields and reads the whole file into memory. It then connects a UdpClient and
 * starts a BackgroundWorker that listens for datagrams. Next it queries until the device reports
 * RamCodeInXmem, sends Run and waits for RamCode, and streams the image in chunks of up to 1024
 * bytes, each of which must be acknowledged. Finally it sends Reboot. The sending thread and the
 * listener share LastResponse: SendPacket clears it before every send and the listener replaces it
 * with each parsed reply, which every wait loop polls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace SolteNor.Helpers
{
    internal static class RabbitDownloader
    {
        private const int UDP_FW_DOWNLOAD_PORT = 2000;
        /// <summary>
        /// Resend limit used by WaitForStatus and DownloadFW; each loop throws once its counter
        /// goes past 3, that is, on the fourth failure.
        /// </summary>
        private const int MAX_NUM_RETRIES = 3;
        /// <summary>
        /// Chunk size for DownloadFW; a 2500-byte image goes out as chunks of 1024, 1024 and 452
        /// bytes.
        /// </summary>
        private const int MAX_PAYLOAD_SIZE = 1024;
        private const string BIN_FILE_EXT = ".bin";


        /// <summary>
        /// Set by Download and read later by OpenBinFile, the listener's sender filter and
        /// ProcessExceptions.
        /// </summary>
        private static string BinFilePath;
        private static string IPaddress;
   
        private static byte[] BinFile;


        private static UdpClient       udp_client;
        private static BackgroundWorker bgwUDP;
        /// <summary>
        /// Written by the listener thread in ExtractPackage and cleared by SendPacket on the
        /// sending thread; null means no reply has arrived since the last send.
        /// </summary>
        private static UdpDataPackage   LastResponse; // Last response
  
        /// <summary>
        /// Written to byte 0 of every packet; this class sends Query, Run, DownloadFlash and
        /// Reboot.
        /// </summary>
        public enum FWCommands
        {
            Query       = 0x01,
            DownloadRam = 0x02,
            XmemSize    = 0x03,
            DownloadFlash = 0x04,
            Run         = 0x05,
            Reboot      = 0x06,
            SetIp       = 0x07,
            SetSpecificIp = 0x08,
            GetUserBlock  = 0x09,
            Null        = 0x7F
        };

        /// <summary>
        /// Compared with byte 1 of a reply; the wait loops here look for RamCodeInXmem, RamCode,
        /// Ack, Nack and Reboot.
        /// </summary>
        public enum Status
        {
            NotRecevied   = -1,
            Null          = 0x00,
            NeedCode      = 0x01,
            HasCode       = 0x02,
            RamCode       = 0x03,
            NoMem         = 0x04,
            Reboot        = 0x05,
            Ack           = 0x06,
            Nack          = 0x07,
            Sequence      = 0x08,
            RamCodeInXmem = 0x09,
            Frag          = 0x0A
        };

        /// <summary>
        /// Cast to int as the result of Download; 99, outside this set, means the arguments failed
        /// the checks.
        /// </summary>
        private enum ExitErrors
        {
            SUCCESS = 0,
            UNKNOWN = -1,
            FILE_NOT_FOUND = -2,
            DOWNLOADING_FIRMWARE = -3,
            MISSING_FILE_PARAMETER = -4,
            MISSING_IP_PARAMETER = -5,
            TIMEOUT              = -6
        }

        public static event EventHandler<int> FWDownload_Progress;
        public static event EventHandler<int> FWDownload_Started;
     
        /// <summary>
        /// Mirrors the wire layout: command byte, status byte, 2-byte length, 4-byte address, then
        /// data; BuildPacket writes it and ExtractPackage reads it with BitConverter, so multi-byte
        /// fields use the host's byte order.
        /// </summary>
        public class UdpDataPackage
        {
            public byte  Command;
            public byte  Status;
            public short PayloadLength;
            public int   Address;
            public byte[] Data;
        }


        /// <summary>
        /// Download AlraTorR0x.bin updater to AlraTor. No progress tracking should be added to this update 
        /// as AlraTor will immediatelly reboot to open a new UDP comms to update the firmware using the Popup
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="fname"></param>
        public static int Download(string ip, string fname)
        {
            // Stays 99 when ip or fname is null or empty or fname lacks ".bin"; nothing is thrown
            // in that case.
            int result = 99;

            if (ip != null && ip.Length > 0 && fname != null && fname.Length > 0 && fname.Contains(BIN_FILE_EXT))
            {
       
                try
                {                                                            
                    BinFilePath = fname;
                    IPaddress   = ip;

                    // The file is read before any socket is opened, so a missing file fails early;
                    // comms must be open before DownloadFW because every wait depends on the
                    // listener filling LastResponse.
                    OpenBinFile();
                    OpenUDPcomms();     
                    DownloadFW();

                    result = (int)ExitErrors.SUCCESS;
                    Thread.Sleep(15000); //Keep thread alive to receive last messages from AlraTor before closing UPD port

                }
                catch (Exception ex)
                {
                    // Any exception from the three steps becomes a negative ExitErrors code, so
                    // callers get a number rather than an exception.
                    result = (int)ProcessExceptions(ex);

                }

            }


            return result;
        }

 



        /// <summary>
        /// Loads the whole image into BinFile; an empty path throws ArgumentNullException and a
        /// missing file FileNotFoundException, which ProcessExceptions maps to
        /// MISSING_FILE_PARAMETER and FILE_NOT_FOUND.
        /// </summary>
        private static void OpenBinFile()
        {
            Logging.Write("OpenBinFile");
            if (BinFilePath == "")  throw new ArgumentNullException();           

            if (File.Exists(BinFilePath))
            {
                BinFile = File.ReadAllBytes(BinFilePath);
                Logging.Write($" * Firmware File: {BinFilePath} ({BinFile.Length} Bytes)");

            }

            else throw new FileNotFoundException();
           
        }

        private static void OpenUDPcomms()
        {
            Logging.Write("OpenUDPcomms");
            // Drops any reply left from an earlier run so the first wait cannot be satisfied by
            // it.
            LastResponse = null;

            udp_client   = new UdpClient();
            bgwUDP       = new BackgroundWorker();

            bgwUDP.WorkerSupportsCancellation = true;
            bgwUDP.WorkerReportsProgress = true;
            bgwUDP.DoWork += Bgw_DoWork;
              
            // IPAddress.Parse throws FormatException for text that is not an address, which
            // ProcessExceptions reports as UNKNOWN; Connect sets the default destination that the
            // endpoint-less Send in SendPacket needs.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(IPaddress), UDP_FW_DOWNLOAD_PORT);         
            udp_client.Connect(ep);
            
            // The listener must be running before WaitForStatus, which only sees replies through
            // LastResponse.
            bgwUDP.RunWorkerAsync();

            WaitForStatus(Status.RamCodeInXmem);
        }

        /// <summary>
        /// Sends Query and polls LastResponse every 200 ms, resending after six polls (about 1.2
        /// s). The loop ends on any reply whose status matches, whatever its command. After the
        /// fourth resend one more poll runs, then TimeoutException is thrown, roughly 5 s after the
        /// first send.
        /// </summary>
        private static void WaitForStatus(Status AwaitStatus)
        {
            Logging.Write("WaitForStatus");
            int sleepLoop  = 0, retryConnections = 0;           
            byte[] Packet = BuildPacket((byte)FWCommands.Query);
        
            SendPacket(Packet);
           
            while (LastResponse == null || LastResponse.Status != (byte)AwaitStatus)
            {
                Logging.Write("inside wait loop");
                if (sleepLoop > 5)
                {
                    Logging.Write("sleeploop > 5");
                    SendPacket(Packet);
                    sleepLoop = 0;
                    retryConnections++;
                }

                sleepLoop++;
                Logging.Write("sleepLoop " + sleepLoop.ToString());
                Thread.Sleep(200);
                if (retryConnections > MAX_NUM_RETRIES)
                {
                    Logging.Write("requestCounts " + retryConnections.ToString() + " MAX_NUM_RETRIES " + MAX_NUM_RETRIES.ToString());
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// WaitForStatus sends a fresh Query, and SendPacket clears LastResponse, so RamCode must
        /// come from a reply that arrives after that Query, not from the Run reply.
        /// </summary>
        private static void EnableProgrammingMode()
        {
            Logging.Write("EnableProgrammingMode");
            SendPacket(BuildPacket((byte)FWCommands.Run));
            WaitForStatus(Status.RamCode);
        }

        /// <summary>
        /// Sends the image strictly in order, one chunk at a time; each chunk must be acknowledged
        /// before the next, so the device never holds more than one unacknowledged chunk.
        /// </summary>
        private static void DownloadFW()
        {
            Logging.Write("DownloadFW");

            int address     = 0;
            Stopwatch stopwatch = new Stopwatch();
            int packeqQeueNum = 0;
            // Used only for the progress log: ceil(2500 / 1024) = 3.
            int PackageQueue = Convert.ToInt32(Math.Ceiling((float)BinFile.Length / (float)MAX_PAYLOAD_SIZE));
           
            EnableProgrammingMode();

            stopwatch.Start();
            while (address < BinFile.Length)  //Send alll bytes from firmware file
            {
                short PayloadLength = 0;
                int retryCounter = 0;
                int timeoutCounter = 0;

                // A full chunk is sent while more than 1024 bytes lie past address. For 2500
                // bytes: at 0, 1476 > 0 gives 1024; at 1024, 1476 > 1024 gives 1024; at 2048 the
                // remainder of 452 is sent.
                if (BinFile.Length - MAX_PAYLOAD_SIZE > address)
                    PayloadLength = MAX_PAYLOAD_SIZE;
                else PayloadLength = (short)(BinFile.Length - address);

                byte[] data = new byte[PayloadLength];

                Array.Copy(BinFile, address, data, 0, PayloadLength);
                // The Address field carries the chunk's byte offset in the file; status is left at
                // 0.
                byte[] Packet = BuildPacket((byte)FWCommands.DownloadFlash, 0, PayloadLength, address, data);
                SendPacket(Packet);
                Stopwatch packetTimer = Stopwatch.StartNew();


                // Exits only on a non-null reply that has the DownloadFlash command and Ack
                // status; when LastResponse is null the first operand short-circuits, so Status is
                // not read.
                while (!(LastResponse != null && LastResponse.Command == (byte)FWCommands.DownloadFlash) 
                      || LastResponse.Status != (byte)Status.Ack)
                {
                    // SendPacket clears LastResponse, so one Nack triggers only one resend and is
                    // counted once.
                    if (LastResponse != null && LastResponse.Status == (byte)Status.Nack) //Resend the last packet if there was an error
                    {
                        SendPacket(Packet);
                        packetTimer.Restart();
                        retryCounter++;
                    }

                    // On 1200 ms of silence the chunk is resent; the fourth timeout throws, so a
                    // chunk gets at most three timed resends (about 4.8 s in all).
                    if (packetTimer.ElapsedMilliseconds > 1200) //Resend the last packet if no reply arrived in time
                    {
                        if (++timeoutCounter > MAX_NUM_RETRIES) throw new TimeoutException();
                        SendPacket(Packet);
                        packetTimer.Restart();
                    }

                    // After four Nacks for one chunk the device is told to reboot;
                    // OperationCanceledException maps to DOWNLOADING_FIRMWARE, unless RebootRabbit
                    // itself times out first.
                    if (retryCounter > MAX_NUM_RETRIES)
                    {
                        Logging.Write("ERROR: Maximum number of NAK responses for a package reached - retryCounter " + retryCounter.ToString());
                        RebootRabbit();
                        throw new OperationCanceledException();
                    }

                    Thread.Sleep(1);
                }

                // The offset advances only after an Ack, so a resent chunk always reuses the same
                // offset and data.
                address += PayloadLength;

                packeqQeueNum++;
                Logging.Write(packeqQeueNum.ToString() + " of " + PackageQueue.ToString() + " packets sent");
            }

            RebootRabbit();       
            stopwatch.Stop();

            // Integer division truncates, so 2999 ms logs as 2s.
            Logging.Write($" * Firmware Downloaded - Time elapsed: {stopwatch.ElapsedMilliseconds/1000}s");
        }

        /// <summary>
        /// Sends Reboot and polls every 500 ms, resending after three polls. It throws
        /// TimeoutException after the fourth resend plus one poll, about 6.5 s. It needs udp_client
        /// and the listener from OpenUDPcomms.
        /// </summary>
        public static void RebootRabbit()
        {
            int sleepLoop = 0, retryConnections = 0;
            byte[] Packet = BuildPacket((byte)FWCommands.Reboot);

            SendPacket(Packet);
            Logging.Write(" * Reboot command sent to AlraTor...");

            while (LastResponse == null || LastResponse.Status != (byte)Status.Reboot)
            {
                if (sleepLoop > 2)
                {
                    SendPacket(Packet);
                    sleepLoop = 0;
                    retryConnections++;
                }

                sleepLoop++;
                Thread.Sleep(500);
                if (retryConnections > 3)
                {
                    throw new TimeoutException();
                }
            }

        }

        /// <summary>
        /// Always produces an 8-byte header, then Data only when PayloadLength &gt; 0; Data must
        /// then hold exactly PayloadLength bytes. On a little-endian host, Query gives 01 00 00 00
        /// 00 00 00 00.
        /// </summary>
        private static byte[] BuildPacket(byte Command, byte Status = 0, short PayloadLength = 0, int Address = 0, byte[] Data = null)
        {
            List<byte> Message = new List<byte>();

            Message.Add(Command);
            Message.Add(Status);
            Message.AddRange(BitConverter.GetBytes(PayloadLength));
            Message.AddRange(BitConverter.GetBytes(Address));

            if (PayloadLength > 0)
            {
                Message.AddRange(Data);
            }

            return Message.ToArray();
        }

        private static void SendPacket(byte[] Packet)
        {
            // Clearing before sending is what makes every wait loop accept only replies that
            // arrive after the latest send; an empty packet still clears it.
            LastResponse = null;
            if (Packet.Length > 0)
            {
                udp_client.Send(Packet, Packet.Length);
                Logging.Write("Packet sent...");
            }
        }

        /// <summary>
        /// Receive blocks until a datagram arrives; datagrams whose sender differs from IPaddress
        /// are ignored. An exception, such as one from a datagram shorter than 8 bytes, is logged
        /// and the loop keeps listening.
        /// </summary>
        private static void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "UDP Downloader Listener Thread";

            while (!bgwUDP.CancellationPending && (udp_client != null) && !bgwUDP.CancellationPending)
            {
                try
                {                              
                    // Only a placeholder; Receive overwrites it with the sender's endpoint, which
                    // the address check below uses.
                    var remoteEP = new IPEndPoint(IPAddress.Parse("0.0.0.0"), UDP_FW_DOWNLOAD_PORT);

                    byte[] data = udp_client.Receive(ref remoteEP);

                    if ((data.Length > 0) && remoteEP.Address.Equals(IPAddress.Parse(IPaddress)))
                    { 
                        ParseResponse(data);
                    }

                }
                catch (Exception ex)
                {
                    Logging.Write("ERROR: Exception on listener: " + ex);
                }
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Stores every reply in LastResponse, but logs only Query and Reboot replies;
        /// DownloadFlash replies are left for DownloadFW's loop to inspect.
        /// </summary>
        private static void ParseResponse(byte[] data)
        {
            ExtractPackage(data);

            string message = System.Text.Encoding.ASCII.GetString(LastResponse.Data);

            switch (LastResponse.Command)
            {
                case (byte)FWCommands.Query:
                    if (LastResponse.Status == (byte)Status.RamCodeInXmem)
                    {
                        Logging.Write(" * AlraTor Detected: " + message);
                    }
                    else if (LastResponse.Status == (byte)Status.RamCode)
                    {
                        Logging.Write(" * RAM Loader Running: " + message);
                    }
                    break;

                case (byte)FWCommands.Reboot:
                    if (LastResponse.Status == (byte)Status.Reboot)
                    {
                        Logging.Write(" * AlraTor Rebooting detected... " + message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Needs at least 8 bytes, or the indexing and BitConverter throw into the listener's
        /// catch. Data takes every byte after the header, whatever PayloadLength says.
        /// </summary>
        private static void ExtractPackage(byte[] data)
        {
            UdpDataPackage UdpData = new UdpDataPackage
            {
                Command = data[0],
                Status = data[1],
                PayloadLength = BitConverter.ToInt16(data, 2),
                Address = BitConverter.ToInt32(data, 4),
            };

            UdpData.Data = new byte[UdpData.PayloadLength];
            UdpData.Data = data.Skip(8).ToArray();

            // Assigned only after the object is filled, so a waiting loop never sees a half-built
            // reply.
            LastResponse = UdpData;
        }  

        /// <summary>
        /// Types are matched exactly, so an exception derived from one of these types falls through
        /// to UNKNOWN.
        /// </summary>
        private static ExitErrors ProcessExceptions(Exception ex)
        {
            Type exceptionType = ex.GetType();

            if (exceptionType == typeof(TimeoutException))
            {
                Logging.Write("ERROR: Timeout reached when trying to get responses from AlraTor");
                return ExitErrors.TIMEOUT;            
            }

            if (exceptionType == typeof(FileNotFoundException))
            {
                Logging.Write("ERROR: We could not find the firmware file: " + BinFilePath);
                return ExitErrors.FILE_NOT_FOUND;              
            }

            if (exceptionType == typeof(ArgumentNullException))
            {
                Logging.Write("ERROR: Missing aguments");

                // An ArgumentNullException with neither field empty skips both returns and ends as
                // UNKNOWN.
                if (BinFilePath == "")
                {
                    return ExitErrors.MISSING_FILE_PARAMETER;                               
                }
                else if (IPaddress == "")
                {
                    return ExitErrors.MISSING_IP_PARAMETER;
                }   
            }                      

            if (exceptionType == typeof(OperationCanceledException))
            {
                Logging.Write("ERROR: Firmware could not be uploaded");
                return ExitErrors.DOWNLOADING_FIRMWARE;      
            }             

            Logging.Write("ERROR: Unknown Exception: " + ex);
            return ExitErrors.UNKNOWN;

        }

    }
}

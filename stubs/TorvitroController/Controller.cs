// Stand-in for the master controller and the devices behind it (hardware that can't be had here), on loopback TCP.
// It takes the library's frames as they go on the wire (each 0xFF doubled; SLIP between C0 bytes; master id
// little-endian, FCS, command, data, then the CRC-16 of TORVITRO.CRC16, high byte first), checks the CRC, and answers
// with the command | 0x80 and the same master id and FCS. It keeps a memory of its own: flash and EEPROM (which holds
// the configuration) of the master and of each device, written by 53/54 (5B/5C for a device) and read back by 51/52
// (59/5A); 02 names the master, 42 finds a device, 43/44 reset them. The master's files: 60 selects one (a new name
// makes an empty file), 64 writes into it (a write at position 0 starts it anew), 63 reads it, 65 creates (empties)
// and 66 deletes a file. 70/71 set the master's and the PD clock (no date: only read it) and answer with it. The
// console (03) answers "ver", "time" and "dir" (the files and their sizes) from that state. 48 adds a device (type 2) to
// the master. The PD side (layouts as the library's Protocol.xml has them): the pour and information records the
// pumps left (AddPour/AddInfo; --pours N at the start), counted by 19, read oldest first by 11/12 (with the fields the
// request's option asks for) and cleared by 1A; the credits (at most CreditMax) enabled by 21, counted by 24, read by
// position (25) or serial (26), cancelled by type and value (29), from a position (2A) or by serial (2B); the status
// (13: devices, records waiting, credits); the adjustment of a device it has (14, answered 94). A command it does not know, a device it does not
// have or a CRC that does not match gets the error reply 81 with its code (2: command, 5: device link, 1: failed).
// Start: mono TorvitroController.exe --port 4001 [--master 305419896] [--devices 1001,1002]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TORVITRO;

namespace TorvitroController
{
    public class Controller : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly API _hex = new API();
        private readonly SLIP _slip = new SLIP();
        private readonly Dictionary<(uint Device, bool Eeprom), byte[]> _memory = new Dictionary<(uint, bool), byte[]>();
        private readonly TimeSpan[] _clocks = new TimeSpan[2];
        private readonly DateTime _started = DateTime.Now;
        private string _activeFile = "";

        public class Record
        {
            public int Number, Nozzle, Volume, Amount, Code;
            public DateTime When = DateTime.Now;
        }

        public class Credit
        {
            public int Serial, Type, Value;
        }

        public const int CreditMax = 100;
        public List<Record> Pours { get; } = new List<Record>();
        public List<Record> Infos { get; } = new List<Record>();
        public List<Credit> Credits { get; } = new List<Credit>();
        private int _records, _serials;

        public void AddPour(int nozzle, int volume, int amount)
        {
            lock (Pours) Pours.Add(new Record { Number = ++_records, Nozzle = nozzle, Volume = volume, Amount = amount });
        }

        public void AddInfo(int code)
        {
            lock (Pours) Infos.Add(new Record { Number = ++_records, Code = code });
        }

        public Dictionary<string, List<byte>> Files { get; } = new Dictionary<string, List<byte>>(StringComparer.OrdinalIgnoreCase);
        public const string Firmware = "SC200-STANDIN 1.0";

        public uint MasterId { get; }
        public HashSet<uint> Devices { get; }
        public int Resets { get; private set; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Controller(int port, uint masterId, IEnumerable<uint> devices)
        {
            MasterId = masterId;
            Devices = new HashSet<uint>(devices);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Accept);
        }

        public void Dispose() => _listener.Stop();

        /// <summary>
        /// What the controller holds in one memory area (device 0 is the master), 0xFF where nothing was written.
        /// </summary>
        public byte[] Memory(uint device, bool eeprom, int address, int length)
        {
            lock (_memory)
            {
                _memory.TryGetValue((device, eeprom), out var area);
                return Enumerable.Range(address, length).Select(a => area != null && a < area.Length ? area[a] : (byte)0xFF).ToArray();
            }
        }

        private void Write(uint device, bool eeprom, int address, byte[] data)
        {
            lock (_memory)
            {
                _memory.TryGetValue((device, eeprom), out var area);
                if (area == null || area.Length < address + data.Length)
                {
                    var grown = Enumerable.Repeat((byte)0xFF, address + data.Length).ToArray();
                    area?.CopyTo(grown, 0);
                    _memory[(device, eeprom)] = area = grown;
                }
                data.CopyTo(area, address);
            }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
                var _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = new List<byte>();
                var buffer = new byte[4096];
                bool escapeFF = false;
                try
                {
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each 0xFF of the frame comes doubled.
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] == 0xFF && !escapeFF) { escapeFF = true; continue; }
                            escapeFF = false;
                            pending.Add(buffer[i]);
                        }
                        int start, end;
                        while ((start = pending.IndexOf(0xC0)) >= 0 && (end = pending.IndexOf(0xC0, start + 1)) > start)
                        {
                            if (end == start + 1) { pending.RemoveAt(start); continue; }
                            string packed = _hex.ByteArrayToHexString(pending.Skip(start).Take(end - start + 1).ToArray());
                            pending.RemoveRange(0, end + 1);
                            _slip.UnPackage(packed, out string frame);
                            byte[] reply = Answer(_hex.HexStringToByteArray(frame));
                            _slip.Package(_hex.ByteArrayToHexString(reply), out string framed);
                            var wire = _hex.HexStringToByteArray(framed).SelectMany(b => b == 0xFF ? new byte[] { 0xFF, 0xFF } : new[] { b }).ToArray();
                            stream.Write(wire, 0, wire.Length);
                        }
                    }
                }
                catch (System.IO.IOException) { }
            }
        }

        private static ushort Crc(byte[] data) => new CRC16().GenCRC16(data);

        private static int Int16(byte[] data, int at) => data[at] | data[at + 1] << 8;

        private static uint Int32(byte[] data, int at) => (uint)(data[at] | data[at + 1] << 8 | data[at + 2] << 16 | data[at + 3] << 24);

        private static byte[] Bytes16(int value) => new[] { (byte)value, (byte)(value >> 8) };

        private byte[] Answer(byte[] frame)
        {
            if (frame.Length < 8) return new byte[0];
            byte[] body = frame.Take(frame.Length - 2).ToArray();
            byte fcs = body[4], command = body[5];
            if (Crc(body) != (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]))
                return Error(fcs, 1, command);
            uint master = Int32(body, 0);
            byte[] data = body.Skip(6).ToArray();
            if (command == 0x02)
                return Reply(fcs, 0x82, new byte[0]);
            if (master != MasterId)
                return Error(fcs, 5, command);
            switch (command)
            {
                case 0x42:
                case 0x44:
                    if (!Devices.Contains(Int32(data, 0))) return Error(fcs, 5, command);
                    if (command == 0x44) Resets++;
                    return Reply(fcs, (byte)(command | 0x80), data.Take(4));
                case 0x43:
                    Resets++;
                    return Reply(fcs, 0xC3, new byte[0]);
                case 0x51: case 0x52: case 0x53: case 0x54:
                case 0x59: case 0x5A: case 0x5B: case 0x5C:
                {
                    // [device id] length (2) address (4) [data], all little-endian.
                    bool ofDevice = command >= 0x59, eeprom = (command & 1) == 0, write = (command & 7) >= 3;
                    uint device = ofDevice ? Int32(data, 0) : 0;
                    if (ofDevice && !Devices.Contains(device)) return Error(fcs, 5, command);
                    int at = ofDevice ? 4 : 0, length = Int16(data, at), address = (int)Int32(data, at + 2);
                    var head = data.Take(at + 6).ToArray();
                    if (write)
                    {
                        Write(device, eeprom, address, data.Skip(at + 6).Take(length).ToArray());
                        return Reply(fcs, (byte)(command | 0x80), head);
                    }
                    return Reply(fcs, (byte)(command | 0x80), head.Concat(Memory(device, eeprom, address, length)));
                }
                case 0x60: case 0x65: case 0x66:
                {
                    string name = System.Text.Encoding.ASCII.GetString(data, 2, Int16(data, 0));
                    lock (Files)
                    {
                        if (command == 0x66 && !Files.Remove(name)) return Error(fcs, 4, command);
                        if (command == 0x65 || (command == 0x60 && !Files.ContainsKey(name))) Files[name] = new List<byte>();
                        if (command == 0x60) _activeFile = name;
                    }
                    return Reply(fcs, (byte)(command | 0x80), data.Take(2 + name.Length));
                }
                case 0x63: case 0x64:
                {
                    int length = Int16(data, 0), position = (int)Int32(data, 2);
                    lock (Files)
                    {
                        if (!Files.TryGetValue(_activeFile, out var file)) return Error(fcs, 4, command);
                        if (command == 0x64)
                        {
                            if (position == 0) file.Clear();
                            while (file.Count < position + length) file.Add(0);
                            for (int i = 0; i < length; i++) file[position + i] = data[6 + i];
                            return Reply(fcs, 0xE4, data.Take(6));
                        }
                        var part = file.Skip(position).Take(length).ToArray();
                        return Reply(fcs, 0xE3, Bytes16(part.Length).Concat(data.Skip(2).Take(4)).Concat(part));
                    }
                }
                case 0x70: case 0x71:
                {
                    // Year (two digits), month, day, hour, minute, second, one byte each.
                    int clock = command - 0x70;
                    if (Int16(data, 0) == 6)
                        _clocks[clock] = new DateTime(2000 + data[2], data[3], data[4], data[5], data[6], data[7]) - DateTime.Now;
                    var now = DateTime.Now + _clocks[clock];
                    return Reply(fcs, (byte)(command | 0x80), Bytes16(6).Concat(new[] { (byte)(now.Year % 100), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }));
                }
                case 0x03:
                {
                    string line = System.Text.Encoding.ASCII.GetString(data, 2, Int16(data, 0)).Trim().ToLowerInvariant();
                    string answer;
                    lock (Files)
                        answer = line == "ver" ? Firmware
                            : line == "time" ? (DateTime.Now + _clocks[0]).ToString("yyyy-MM-dd HH:mm:ss")
                            : line == "dir" ? string.Join(";", Files.Select(file => file.Key + " " + file.Value.Count))
                            : "unknown command: " + line;
                    var text = System.Text.Encoding.ASCII.GetBytes(answer);
                    return Reply(fcs, 0x83, Bytes16(text.Length).Concat(text));
                }
                case 0x48:
                {
                    uint id = 0x02000001u;
                    lock (Devices)
                    {
                        while (Devices.Contains(id)) id++;
                        Devices.Add(id);
                    }
                    return Reply(fcs, 0xC8, BitConverter.GetBytes(id));
                }
                case 0x19: case 0x1A:
                    lock (Pours)
                    {
                        if (command == 0x1A)
                        {
                            Pours.RemoveRange(0, Math.Min(Pours.Count, (int)Int32(data, 0)));
                            Infos.RemoveRange(0, Math.Min(Infos.Count, (int)Int32(data, 4)));
                        }
                        return Reply(fcs, (byte)(command | 0x80), BitConverter.GetBytes(Pours.Count).Concat(BitConverter.GetBytes(Infos.Count)));
                    }
                case 0x14:
                {
                    // The adjustment of a device: 94 with the option and, per its bits, the PD's date and time (7),
                    // seconds and milliseconds since the start (6, 5), the device count (always), the devices
                    // available (3), the structures and bits (2, 1: none kept) and the new and deleted devices (0).
                    int option = Int16(data, 0);
                    if (!Devices.Contains(Int32(data, 6))) return Error(fcs, 5, command);
                    var now = DateTime.Now + _clocks[1];
                    var up = DateTime.Now - _started;
                    byte devices;
                    lock (Devices) devices = (byte)Devices.Count;
                    var fields = new (int Bit, byte[] Bytes)[]
                    {
                        (7, new[] { (byte)(now.Year % 100), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }),
                        (6, BitConverter.GetBytes((int)up.TotalSeconds)), (5, Bytes16(up.Milliseconds)), (-1, Bytes16(devices)),
                        (3, new[] { devices }), (2, new byte[] { 0 }), (1, new byte[] { 0 }), (0, new byte[] { 0, 0 }),
                    };
                    return Reply(fcs, 0x94, Bytes16(option).Concat(fields.Where(f => f.Bit < 0 || (option >> f.Bit & 1) == 1).SelectMany(f => f.Bytes)));
                }
                case 0x13:
                {
                    int option = Int16(data, 0);
                    byte[][] fields;
                    lock (Pours) lock (Credits)
                        fields = new[] { new[] { (byte)Devices.Count }, BitConverter.GetBytes(Pours.Count), BitConverter.GetBytes(Infos.Count), Bytes16(Credits.Count) };
                    return Reply(fcs, 0x93, Bytes16(option).Concat(fields.Where((_, bit) => (option >> bit & 1) == 1).SelectMany(b => b)));
                }
                case 0x11: case 0x12:
                {
                    int option = Int16(data, 0);
                    Record record;
                    lock (Pours) record = (command == 0x11 ? Pours : Infos).FirstOrDefault();
                    if (record == null) return Error(fcs, 1, command);
                    var date = new[] { (byte)(record.When.Year % 100), (byte)record.When.Month, (byte)record.When.Day };
                    var time = new[] { (byte)record.When.Hour, (byte)record.When.Minute, (byte)record.When.Second };
                    // The fields in Protocol.xml's order, each present when its option bit is set.
                    var fields = command == 0x11
                        ? new[] { BitConverter.GetBytes(record.Number), new[] { (byte)record.Nozzle }, BitConverter.GetBytes(record.Volume), BitConverter.GetBytes(record.Amount), date, time }
                        : new[] { BitConverter.GetBytes(record.Number), Bytes16(record.Code), date, time };
                    return Reply(fcs, (byte)(command | 0x80), Bytes16(option).Concat(fields.Where((_, bit) => (option >> bit & 1) == 1).SelectMany(b => b)));
                }
                case 0x21: case 0x24: case 0x25: case 0x26: case 0x29: case 0x2A: case 0x2B:
                    lock (Credits)
                    {
                        int before = Credits.Count;
                        switch (command)
                        {
                            case 0x21:
                            {
                                int option = Int16(data, 0), at = 2, type = 0, value = 0;
                                if ((option & 1) == 1) type = data[at++];
                                if ((option & 2) == 2) value = (int)Int32(data, at);
                                if (Credits.Count >= CreditMax) return Error(fcs, 3, command);
                                Credits.Add(new Credit { Serial = ++_serials, Type = type, Value = value });
                                return Reply(fcs, 0xA1, Bytes16(Credits.Count).Concat(Bytes16(CreditMax)));
                            }
                            case 0x24:
                                return Reply(fcs, 0xA4, Bytes16(Credits.Count).Concat(Bytes16(CreditMax)));
                            case 0x25: case 0x26:
                            {
                                int position = command == 0x25 ? Int16(data, 0) : Credits.FindIndex(c => c.Serial == Int16(data, 0)) + 1;
                                if (position < 1 || position > Credits.Count) return Error(fcs, 1, command);
                                var credit = Credits[position - 1];
                                return Reply(fcs, (byte)(command | 0x80), Bytes16(position).Concat(Bytes16(credit.Serial)).Concat(new[] { (byte)credit.Type }).Concat(BitConverter.GetBytes(credit.Value)));
                            }
                            case 0x29:
                            {
                                int option = Int16(data, 0), at = 2;
                                int? type = (option & 1) == 1 ? data[at++] : (int?)null, value = (option & 2) == 2 ? (int)Int32(data, at) : (int?)null;
                                Credits.RemoveAll(c => (type == null || c.Type == type) && (value == null || c.Value == value));
                                break;
                            }
                            case 0x2A:
                            {
                                int position = Math.Max(1, Int16(data, 0));
                                if (position <= Credits.Count) Credits.RemoveRange(position - 1, Math.Min(Int16(data, 2), Credits.Count - position + 1));
                                break;
                            }
                            case 0x2B:
                                Credits.RemoveAll(c => c.Serial == Int16(data, 0));
                                break;
                        }
                        return Reply(fcs, (byte)(command | 0x80), Bytes16(before - Credits.Count).Concat(Bytes16(Credits.Count)));
                    }
                default:
                    return Error(fcs, 2, command);
            }
        }

        /// <summary>
        /// The error reply 81: its code (1 failed, 2 command, 3 overflow, 4 file, 5 device link) and the command.
        /// </summary>
        private byte[] Error(byte fcs, int code, byte command) => Reply(fcs, 0x81, Bytes16(code).Concat(new[] { command }));

        private byte[] Reply(byte fcs, byte command, IEnumerable<byte> data)
        {
            var body = BitConverter.GetBytes(MasterId).Concat(new[] { fcs, command }).Concat(data).ToArray();
            ushort crc = Crc(body);
            return body.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
            using (var controller = new Controller(int.Parse(Arg("--port", "4001")), uint.Parse(Arg("--master", "305419896")),
                Arg("--devices", "1001").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse)))
            {
                for (int i = 1; i <= int.Parse(Arg("--pours", "0")); i++) controller.AddPour(1 + i % 4, 1000 * i, 1650 * i);
                Console.WriteLine($"Controller {controller.MasterId} on 127.0.0.1:{controller.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

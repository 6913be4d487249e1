/*
 * Exercises the TORVITRO API over TCP against an in-process test controller that knows master
 * 0x12345678 and one device, 1001. Each test gets a fresh controller, a fresh API and a temporary
 * work folder. The constructor sets up and opens the link, and every test synchronises with the
 * master before its other calls. Two tests also start a separate database server process, reach it
 * over ODBC and kill it in finally. Results are compared with the controller's memory, files and
 * counters.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TORVITRO;
using TorvitroController;
using Xunit;

namespace Tests.Net48.Torvitro
{
    /// <summary>
    /// The device-controller library over TCP against the controller stand-in, with the configuration files shipped
    /// beside the library (ConfigDirSet("") reads them from the working directory).
    /// </summary>
    public class ControllerTests : IDisposable
    {
        private const uint Master = 0x12345678;
        /// <summary>
        /// The id list makes 1001 the only device known at the start, so other ids such as 999 give
        /// -21.
        /// </summary>
        private readonly Controller _controller = new Controller(0, Master, new uint[] { 1001 });
        private readonly API _api = new API();
        /// <summary>
        /// A new folder for each test instance, deleted with all its contents on dispose.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "torvitro-" + Guid.NewGuid().ToString("N"));

        public ControllerTests()
        {
            Directory.CreateDirectory(_work);
            // Must come before ConfigDirSet, which is given no folder of its own.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal(0, _api.ConfigDirSet(""));
            // Mode, then the network target on the controller's port, then open: each call must
            // return 0 or the test fails before it starts.
            Assert.Equal(0, _api.HLModeSet(2));
            Assert.Equal(0, _api.HLNetWorkSet("127.0.0.1", _controller.Port, 5000));
            Assert.Equal(0, _api.HLOpen(0));
        }

        public void Dispose()
        {
            // The link is closed before the controller it talks to is disposed.
            _api.HLClose(0);
            _controller.Dispose();
            Directory.Delete(_work, true);
        }

        /// <summary>
        /// This method hides System.IO.File inside the class, which is why the file calls below are
        /// fully qualified.
        /// </summary>
        private string File(string name, int size)
        {
            string path = Path.Combine(_work, name);
            // Each byte is (i * 7 + 1) cut to a byte: 1, 8, 15, up to 253 at i = 36, then 4 at i =
            // 37. A shifted or dropped byte therefore breaks the comparisons.
            System.IO.File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 1)).ToArray());
            return path;
        }

        [Fact]
        public void TheMasterTakesItsFirmwareAndGivesItBack()
        {
            Assert.Equal(0, _api.SyncMaster(Master));
            // 0x12345678 fits in an int, so the cast keeps its value for the comparison.
            Assert.Equal((int)Master, _api.GetMasterID());
            // The master hands its id out again, as it goes on the wire (little-endian).
            Assert.Equal(0, _api.StartSync());
            Assert.Equal((int)Master, _api.GetMasterID());
            Assert.Equal(0, _api.SetDeviceType(1));
            string firmware = File("firmware.bin", 300);
            // A flash write lands in the controller's memory for device 0, read with the false
            // flag from offset 0.
            Assert.Equal(0, _api.FlashWrite(firmware));
            Assert.Equal(System.IO.File.ReadAllBytes(firmware), _controller.Memory(0, false, 0, 300));
            Assert.Equal(0, _api.FlashVerify(firmware));
            string read = Path.Combine(_work, "read.bin");
            Assert.Equal(0, _api.FlashRead(read));
            // The read-back file may be longer than the firmware, so only its first 300 bytes are
            // compared.
            Assert.Equal(System.IO.File.ReadAllBytes(firmware), System.IO.File.ReadAllBytes(read).Take(300).ToArray());
            Assert.Equal(0, _api.ResetMaster());
            // The controller counts resets; a single reset call gives 1.
            Assert.Equal(1, _controller.Resets);
        }

        [Fact]
        public void ADeviceBehindTheMasterTakesItsEepromAndAnUnknownOneIsNotFound()
        {
            Assert.Equal(0, _api.SyncMaster(Master));
            // The device type is set before syncing a device behind the master.
            Assert.Equal(0, _api.SetDeviceType(2));
            // 999 is not in the controller's id list.
            Assert.Equal(-21, _api.SyncDevice(999));
            Assert.Equal(0, _api.SyncDevice(1001));
            string eeprom = File("eeprom.bin", 256);
            Assert.Equal(0, _api.EepWrite(eeprom));
            // EEPROM writes show up in the controller's memory for device 1001 with the true flag.
            Assert.Equal(System.IO.File.ReadAllBytes(eeprom), _controller.Memory(1001, true, 0, 256));
            string read = Path.Combine(_work, "eeprom-read.bin");
            Assert.Equal(0, _api.EepRead(read));
            // Unlike the flash read, the EEPROM read is compared whole, so it must be exactly the
            // 256 bytes written.
            Assert.Equal(System.IO.File.ReadAllBytes(eeprom), System.IO.File.ReadAllBytes(read));
            Assert.Equal(0, _api.ResetDevice());
        }
    
        [Fact]
        public void TheMasterKeepsFilesAClockAndAConsole()
        {
            Assert.Equal(0, _api.SyncMaster(Master));
            // 500 bytes go in packages of 200 (Link.xml).
            string local = File("prices.dat", 500);
            Assert.Equal(0, _api.MSTFileWrite(local, "PRICES.DAT"));
            // The controller keeps master files by name; the bytes must match after being split
            // into packages.
            Assert.Equal(System.IO.File.ReadAllBytes(local), _controller.Files["PRICES.DAT"].ToArray());
            Assert.Equal(0, _api.MSTFileVerify(local, "PRICES.DAT"));
            string back = Path.Combine(_work, "back.dat");
            Assert.Equal(0, _api.MSTFileRead(back, "PRICES.DAT"));
            Assert.Equal(System.IO.File.ReadAllBytes(local), System.IO.File.ReadAllBytes(back));
            Assert.Equal(0, _api.MSTConsole("dir", out string dir));
            // The dir command lists each file as its name and its size in bytes.
            Assert.Equal("PRICES.DAT 500", dir);
            Assert.Equal(0, _api.MSTFileDelete("PRICES.DAT"));
            // Deleting the same file a second time gives -5, since it is gone.
            Assert.Equal(-5, _api.MSTFileDelete("PRICES.DAT"));
            Assert.Equal(0, _api.MSTSetTime("2026-01-02 03:04:05", out _));
            Assert.Equal(0, _api.MSTConsole("time", out string time));
            // Only compared to the minute, because the controller's clock keeps running after it
            // is set.
            Assert.StartsWith("2026-01-02 03:04", time);
        }

        /// <summary>
        /// Wraps command elements in a Protocol root and writes them to a file, the form in which
        /// PDEnableCredit and PDCancelCreditOption take their input.
        /// </summary>
        private string Xml(string name, string elements)
        {
            string path = Path.Combine(_work, name);
            System.IO.File.WriteAllText(path, "<Protocol>" + elements + "</Protocol>");
            return path;
        }

        [Fact]
        public void ThePumpsRecordsAndCreditsAreReadAndManaged()
        {
            // Two pour records (nozzle, volume, amount, as the XML below shows) and one info
            // record with code 7 are queued before syncing.
            _controller.AddPour(2, 1500, 2475);
            _controller.AddPour(3, 2000, 3300);
            _controller.AddInfo(7);
            Assert.Equal(0, _api.SyncMaster(Master));
            Assert.Equal(0, _api.PDReadRecordNum(out int pours, out int infos));
            Assert.Equal((2, 1), (pours, infos));
            // The oldest pour record, with the fields of option bits 0-3 (Protocol.xml).
            Assert.Equal(0, _api.PDReadXml(0x0F, 0x11, out string pour));
            var record = System.Xml.Linq.XDocument.Parse(pour).Root;
            // Record 1 is the first pour added: nozzle 2, volume 1500, amount 2475.
            Assert.Equal(new[] { "1", "2", "1500", "2475" }, new[] { "Record", "Nozzle", "Volume", "Amount" }.Select(n => (string)record.Element(n).Attribute("Data")));
            Assert.Null(record.Element("Date"));
            // Clearing one pour and no infos leaves counts of (1, 1).
            Assert.Equal(0, _api.PDClearRecordBatch(1, 0, out pours, out infos));
            Assert.Equal((1, 1), (pours, infos));
            string info = Path.Combine(_work, "info.xml");
            // The info record is written to a file; it is selected with 0x12, where the pour
            // record used 0x11.
            Assert.Equal(0, _api.PDRead(0x03, 0x12, info));
            Assert.Equal("7", (string)System.Xml.Linq.XDocument.Load(info).Root.Element("Code").Attribute("Data"));

            // Credits: two enabled, read by position and serial, cancelled by serial and by type.
            Assert.Equal(0, _api.PDEnableCredit(Xml("c1.xml", "<CMD Data=\"33\"/><Option Data=\"3\"/><CType Data=\"1\"/><CValue Data=\"500\"/>"), out int credits, out int max));
            // The first credit makes one, out of a maximum of 100.
            Assert.Equal((1, 100), (credits, max));
            Assert.Equal(0, _api.PDEnableCredit(Xml("c2.xml", "<CMD Data=\"33\"/><Option Data=\"3\"/><CType Data=\"1\"/><CValue Data=\"700\"/>"), out credits, out max));
            Assert.Equal(0, _api.PDReadCreditNumber(out credits, out max));
            Assert.Equal(2, credits);
            string credit = Path.Combine(_work, "credit.xml");
            // Position 2 is the second credit enabled, value 700; serial 1 below is the first one,
            // value 500.
            Assert.Equal(0, _api.PDReadCreditPosition(2, credit));
            Assert.Equal("700", (string)System.Xml.Linq.XDocument.Load(credit).Root.Element("CValue").Attribute("Data"));
            Assert.Equal(0, _api.PDReadCreditSerial(1, credit));
            Assert.Equal("500", (string)System.Xml.Linq.XDocument.Load(credit).Root.Element("CValue").Attribute("Data"));
            // Cancelling serial 1 removes the 500 credit and leaves the 700 one.
            Assert.Equal(0, _api.PDcancelCreditSerial(1, out int cancelled, out int left));
            Assert.Equal((1, 1), (cancelled, left));
            // Cancelling by type 1 takes the remaining credit, so none are left.
            Assert.Equal(0, _api.PDCancelCreditOption(Xml("cancel.xml", "<CMD Data=\"41\"/><Option Data=\"1\"/><CType Data=\"1\"/>"), out cancelled, out left));
            Assert.Equal((1, 0), (cancelled, left));
            // A device added to the master gets a device id of type 2, and can be adjusted; the status counts it.
            Assert.Equal(0, _api.AddDevice(out uint added));
            Assert.Equal(2, _api.DeviceIdGetType(added));
            Assert.Equal(0, _api.AdjustDevice(2, (int)added, 1, 0x0F));
            // Adjusting an id the master does not know fails the same way as syncing one: -21.
            Assert.Equal(-21, _api.AdjustDevice(2, 999, 1, 0x0F));
            Assert.Equal(0, _api.PDReadXml(0x0F, 0x13, out string status));
            var state = System.Xml.Linq.XDocument.Parse(status).Root;
            // Two devices (1001 and the one just added); one pour and one info are left after the
            // clear, and both credits are cancelled.
            Assert.Equal(new[] { "2", "1", "1", "0" }, new[] { "Devices", "Pours", "Infos", "Credits" }.Select(n => (string)state.Element(n).Attribute("Data")));
        }

        /// <summary>
        /// The SQL Server stand-in as its own program (net10.0), reached through unixODBC and FreeTDS.
        /// </summary>
        private static (Process Server, string ConnectionString) StartDatabase(string file)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(root, "PosSuite.sln"))) root = Path.GetDirectoryName(root);
            // Port 0 lets the server pick its own port; the database lives in a file inside the
            // test's work folder.
            var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll")}\" --port 0 --database \"{file}\" --password pw")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // The server's first output line ends with its port after the last colon; ReadLine
            // blocks until that line is written.
            string port = server.StandardOutput.ReadLine().Split(':').Last();
            // The process is returned along with the connection string so the caller can kill it
            // in finally.
            return (server, $"Driver=FreeTDS;Server=127.0.0.1;Port={port};Database=pos;UID=sa;PWD=pw;TDS_Version=7.4");
        }

        [Fact]
        public void TheDeviceAndProductListsGoFromTheDatabaseToTheMaster()
        {
            var (server, connectionString) = StartDatabase(Path.Combine(_work, "lists.db"));
            try
            {
                using (var db = new OdbcConnection(connectionString))
                {
                    db.Open();
                    new OdbcCommand("CREATE TABLE Device (subid INT PRIMARY KEY, nome NVARCHAR(20) NULL, credito DECIMAL(10,2) NULL)", db).ExecuteNonQuery();
                    // Two rows whose credito values, 19.99 and 0, are read back below as 1999 and
                    // 0, that is, in hundredths.
                    new OdbcCommand("INSERT INTO Device (subid, nome, credito) VALUES (33554433, 'Bomba 1', 19.99), (33554434, 'Bomba 2', 0)", db).ExecuteNonQuery();
                    new OdbcCommand("CREATE TABLE Produtos (codigo INT PRIMARY KEY, nome NVARCHAR(24) NULL, preco DECIMAL(10,2) NULL)", db).ExecuteNonQuery();
                    new OdbcCommand("INSERT INTO Produtos (codigo, nome, preco) VALUES (7, 'Gasoleo', 1.65)", db).ExecuteNonQuery();
                }
                // The API is pointed at the database before the master is synced and the list
                // query runs.
                Assert.Equal(0, _api.SCDataBaseSet(connectionString));
                Assert.Equal(0, _api.SyncMaster(Master));
                Assert.Equal(0, _api.MSTDeviceWrite("SELECT subid, nome, credito FROM Device", false));
                // The device table file on the master is 8192 bytes, even for two rows.
                Assert.Equal(8192, _controller.Files["DEVTAB.BIN"].Count);
                Assert.Equal(0, _api.MSTDeviceVerify("SELECT subid, nome, credito FROM Device", false));
                string devices = Path.Combine(_work, "devices.xml");
                Assert.Equal(0, _api.MSTDeviceRead(devices));
                var read = System.Xml.Linq.XDocument.Load(devices).Root.Elements("Data").ToList();
                // Sorted, since the order of the read-back rows is not checked.
                Assert.Equal(new[] { "Bomba 1:1999", "Bomba 2:0" }, read.Select(d => (string)d.Attribute("nome") + ":" + (string)d.Attribute("credito")).OrderBy(x => x));
                Assert.Equal(0, _api.MSTProductWrite("SELECT codigo, nome, preco FROM Produtos", false));
                string products = Path.Combine(_work, "products.xml");
                Assert.Equal(0, _api.MSTProductRead(products));
                Assert.Contains("Gasoleo", System.IO.File.ReadAllText(products));

                // More devices than the master's list holds: refused, or with CUT written and verified as far as they fit.
                using (var db = new OdbcConnection(connectionString))
                {
                    db.Open();
                    // Adds 200 more rows, subids 33554435 to 33554634, named Bomba 3 to Bomba 202,
                    // for 202 rows in all.
                    new OdbcCommand("INSERT INTO Device (subid, nome, credito) VALUES " + string.Join(", ", Enumerable.Range(3, 200).Select(i => $"({33554432 + i}, 'Bomba {i}', 1)")), db).ExecuteNonQuery();
                }
                // With the flag false, the over-long list is refused with -90.
                Assert.Equal(-90, _api.MSTDeviceWrite("SELECT subid, nome, credito FROM Device", false));
                Assert.Equal(0, _api.MSTDeviceWrite("SELECT subid, nome, credito FROM Device", true));
                // With the flag true, the write succeeds and the first added row, Bomba 3, is on
                // the master.
                Assert.Contains("Bomba 3", System.Text.Encoding.ASCII.GetString(_controller.Files["DEVDATA.BIN"].ToArray()));
                Assert.Equal(0, _api.MSTDeviceVerify("SELECT subid, nome, credito FROM Device", true));
            }
            finally
            {
                // Kills the server even when an assertion has failed.
                server.Kill();
            }
        }

        [Fact]
        public void ADevicesConfigurationGoesToTheDatabaseAndBack()
        {
            var (server, connectionString) = StartDatabase(Path.Combine(_work, "pos.db"));
            try
            {
                // 256 bytes counting down from FF to 00, as 512 hex characters: byte i holds 255 -
                // i.
                string stored = string.Concat(Enumerable.Range(0, 256).Select(i => (255 - i).ToString("X2")));
                using (var db = new OdbcConnection(connectionString))
                {
                    db.Open();
                    new OdbcCommand("CREATE TABLE Device (subid INT PRIMARY KEY, nome NVARCHAR(20) NULL, credito DECIMAL(10,2) NULL, config NVARCHAR(MAX) NULL, tmpconfig NVARCHAR(MAX) NULL)", db).ExecuteNonQuery();
                    // Only tmpconfig is filled; config stays NULL until the save below.
                    new OdbcCommand($"INSERT INTO Device (subid, tmpconfig) VALUES (1001, '{stored}')", db).ExecuteNonQuery();
                }
                Assert.Equal(0, _api.SCDataBaseSet(connectionString));
                Assert.Equal(0, _api.SyncMaster(Master));
                Assert.Equal(0, _api.SetDeviceType(2));
                Assert.Equal(0, _api.SyncDevice(1001));
                // The device's EEPROM gets the File pattern, which differs from the stored one.
                Assert.Equal(0, _api.EepWrite(File("eeprom.bin", 256)));
                // The device's configuration (its EEPROM) is read and saved in its row.
                Assert.Equal(0, _api.CfgRead());
                // Loading with 0 reads the config column, still NULL, and fails with -26; saving
                // with 0 then writes the EEPROM just read into that column as hex.
                Assert.Equal(-26, _api.CfgLoadDatabase(0));
                Assert.Equal(0, _api.CfgSaveDatabase(0));
                using (var db = new OdbcConnection(connectionString))
                {
                    db.Open();
                    // The config column must hold the EEPROM bytes in the API's own hex text form.
                    Assert.Equal(_api.ByteArrayToHexString(System.IO.File.ReadAllBytes(Path.Combine(_work, "eeprom.bin"))),
                        new OdbcCommand("SELECT config FROM Device WHERE subid = 1001", db).ExecuteScalar());
                }
                // A configuration prepared in the database goes to the device.
                Assert.Equal(0, _api.CfgLoadDatabase(1));
                Assert.Equal(0, _api.CfgWrite());
                Assert.Equal(_api.HexStringToByteArray(stored), _controller.Memory(1001, true, 0, 256));
                // Its entries (DeviceInfo2.xml) are read out, one is changed, and the device takes it.
                string entries = Path.Combine(_work, "entries.xml");
                Assert.Equal(0, _api.CfgGetEntry(entries));
                var xml = System.Xml.Linq.XDocument.Load(entries);
                // PulsesPerLitre comes from bytes 18 and 19 of the stored pattern, 237 and 236,
                // low byte first: 237 + 236 * 256 = 60653.
                Assert.Equal((0xED | 0xEC << 8).ToString(), (string)xml.Root.Element("PulsesPerLitre").Attribute("Data"));
                xml.Root.Element("Name").SetAttributeValue("Data", "BOMBA 3");
                xml.Root.Element("Channel").SetAttributeValue("Data", "3");
                xml.Save(entries);
                // The changed name and channel go back to the API and only reach the device with
                // the next CfgWrite.
                Assert.Equal(0, _api.CfgSetEntry(entries));
                Assert.Equal(0, _api.CfgWrite());
                // The name fills bytes 0 to 15, padded with zeros; the channel is byte 16.
                Assert.Equal("BOMBA 3", System.Text.Encoding.ASCII.GetString(_controller.Memory(1001, true, 0, 16)).TrimEnd('\0'));
                Assert.Equal(3, _controller.Memory(1001, true, 16, 1)[0]);
                // Bytes 20 onward keep the stored pattern, so the entry change touches nothing
                // past them.
                Assert.Equal(_api.HexStringToByteArray(stored).Skip(20), _controller.Memory(1001, true, 20, 236));
            }
            finally
            {
                // Kills the server even when an assertion has failed.
                server.Kill();
            }
        }
    }
}

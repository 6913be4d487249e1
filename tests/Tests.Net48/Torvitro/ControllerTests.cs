using System;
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
        private readonly Controller _controller = new Controller(0, Master, new uint[] { 1001 });
        private readonly API _api = new API();
        private readonly string _work = Path.Combine(Path.GetTempPath(), "torvitro-" + Guid.NewGuid().ToString("N"));

        public ControllerTests()
        {
            Directory.CreateDirectory(_work);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal(0, _api.ConfigDirSet(""));
            Assert.Equal(0, _api.HLModeSet(2));
            Assert.Equal(0, _api.HLNetWorkSet("127.0.0.1", _controller.Port, 1000));
            Assert.Equal(0, _api.HLOpen(0));
        }

        public void Dispose()
        {
            _api.HLClose(0);
            _controller.Dispose();
            Directory.Delete(_work, true);
        }

        private string File(string name, int size)
        {
            string path = Path.Combine(_work, name);
            System.IO.File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 1)).ToArray());
            return path;
        }

        [Fact]
        public void TheMasterTakesItsFirmwareAndGivesItBack()
        {
            Assert.Equal(0, _api.SyncMaster(Master));
            Assert.Equal((int)Master, _api.GetMasterID());
            Assert.Equal(0, _api.SetDeviceType(1));
            string firmware = File("firmware.bin", 300);
            Assert.Equal(0, _api.FlashWrite(firmware));
            Assert.Equal(System.IO.File.ReadAllBytes(firmware), _controller.Memory(0, false, 0, 300));
            Assert.Equal(0, _api.FlashVerify(firmware));
            string read = Path.Combine(_work, "read.bin");
            Assert.Equal(0, _api.FlashRead(read));
            Assert.Equal(System.IO.File.ReadAllBytes(firmware), System.IO.File.ReadAllBytes(read).Take(300).ToArray());
            Assert.Equal(0, _api.ResetMaster());
            Assert.Equal(1, _controller.Resets);
        }

        [Fact]
        public void ADeviceBehindTheMasterTakesItsEepromAndAnUnknownOneIsNotFound()
        {
            Assert.Equal(0, _api.SyncMaster(Master));
            Assert.Equal(0, _api.SetDeviceType(2));
            Assert.Equal(-21, _api.SyncDevice(999));
            Assert.Equal(0, _api.SyncDevice(1001));
            string eeprom = File("eeprom.bin", 256);
            Assert.Equal(0, _api.EepWrite(eeprom));
            Assert.Equal(System.IO.File.ReadAllBytes(eeprom), _controller.Memory(1001, true, 0, 256));
            string read = Path.Combine(_work, "eeprom-read.bin");
            Assert.Equal(0, _api.EepRead(read));
            Assert.Equal(System.IO.File.ReadAllBytes(eeprom), System.IO.File.ReadAllBytes(read));
            Assert.Equal(0, _api.ResetDevice());
        }
    }
}

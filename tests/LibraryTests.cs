/*
 * Exercises the device library directly against simulated HID devices loaded from
 * SimulatedDevices.txt: the configurator and update agent protocols, the bootloader interface,
 * image building from hex text, and product definitions. Tests open a device by serial, send
 * commands and check the replies. When a command makes a device re-enumerate under other vendor
 * and product ids, the helpers poll until the same serial shows up there. A handle opened before
 * such a command gets no answers afterwards, which the library reports as -1 or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HidLibrary;
using VALTEVO;
using VALTEVO.Configurator;
using VALTEVO.TIBSL;
using VALTEVO.UpdateAgent;
using Xunit;

namespace HIDConfigurator.Tests
{
    public class LibraryTests
    {
        private static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Thirty-two bytes of 0xFF, which the tests expect the BSL to accept from a blank device
        /// or from one whose reset vector was killed.
        /// </summary>
        private static readonly byte[] BlankBslPassword = Enumerable.Repeat((byte)0xFF, 32).ToArray();

        /// <summary>
        /// xUnit creates a fresh instance for each test, so every test starts with the simulated
        /// devices back in their listed state.
        /// </summary>
        public LibraryTests()
        {
            SimulatedDevices.Load(Path.Combine(Here, "SimulatedDevices.txt"));
        }

        [Fact]
        public void ConfiguratorCountsReadsMemoryJumpsAndKillsItsResetVector()
        {
            Configurator c = Configurator.Open(Device("CAL-0001"));
            Assert.Equal(6, c.GetConfigValueCount());
            // The 128 bytes at 0x8404 are the image header. A read starting 62 bytes in must match
            // the tail of the full read, and the first two bytes 0x01 0x10 are product id 0x1001
            // in little-endian order.
            byte[] whole = c.ReadData(0x8404, 128);
            Assert.Equal(c.ReadData(0x8404 + 62, 66), whole.Skip(62));
            Assert.Equal(new byte[] { 0x01, 0x10 }, whole.Take(2));
            Assert.Equal("CMD_CFG_ERROR_INVALID_INDEX", Assert.Throws<Exception>(() => c.ReadConfigValue(99)).Message);
            Assert.Equal("CMD_CFG_ERROR_MANUFACTURER_PROTECTED", Assert.Throws<Exception>(() => c.ReadConfigValue(6)).Message);
            Assert.False(c.WriteConfigValue(1, new byte[] { 1 }));
            // With the reset vector killed, the reset brings the device back under the BSL's ids
            // instead of its own.
            c.KillResetVector();
            c.Reset();
            Assert.Equal(-1, c.GetConfigValueCount()); // the device has left: no answer
            Assert.Null(c.ReadData(0x8404, 128));
            c.Close();
            WaitForDevice("CAL-0001", TIBSLInterface.VENDOR_ID, TIBSLInterface.PRODUCT_ID);

            c = Configurator.Open(Device("CAL-0004"));
            Assert.True(c.JumpToUpdateAgent());
            WaitForDevice("CAL-0004", UAInterface.VENDOR_ID, UAInterface.PRODUCT_ID);
        }

        [Fact]
        public void UpdateAgentOfAJumpingDeviceTakesDeviceInfoAndFirmware()
        {
            DeviceManager manager = new DeviceManager();
            Assert.True(manager.ReadConfigs(Path.Combine(Here, "DeviceData")));
            manager.UpdateDeviceList();
            CALRENORDevice device = manager.Devices["CAL-0001"];
            Configurator c = Configurator.Open(device.HidDevice);
            c.JumpToUpdateAgent();
            c.Close();
            Assert.True(WaitForMode(manager, device, DeviceMode.UpdateAgent));
            UpdateAgent ua = UpdateAgent.Open(device, 5);
            Assert.Contains(UpdateAgent.FindDevices(), d => DeviceInterface.GetSerial(d) == "CAL-0001");
            Assert.Equal((ushort)0x1001, ua.GetProductID());
            // A wrong password is answered with false, not with an exception.
            Assert.Equal(6, ua.GetChallenge().Length);
            Assert.False(ua.SendPassword("guess"));
            Assert.True(ua.SendPassword("calrenor"));

            // The agent now reports 0x1002, so the image is built for 0x1002 as well and its
            // header's product id matches the device.
            Assert.True(ua.TransmitDeviceInfo(new DeviceInfo(0x1002)));
            Assert.Equal((ushort)0x1002, ua.GetProductID());
            DataBlock[] image = UpdateAgent.ConvertTIHexBlocks(TIHexReader.ReadFile(Path.Combine(Here, "firmware.txt")).ToList(), 0x1002);
            Assert.True(ua.WipeFirmware());
            Assert.True(ua.TransmitFirmware(image));
            Assert.Equal(image[1].Data, ua.ReadData((int)image[1].Address, image[1].Data.Length));
            Assert.True(ua.ValidateFirmware());
            ua.Restart();
            Assert.Null(ua.GetChallenge()); // the device has left: no answer
            ua.Close();
            // After the restart the device returns in normal mode and keeps the new product id.
            Assert.True(WaitForMode(manager, device, DeviceMode.Normal));
            Assert.Equal((ushort)0x1002, device.Pid);

            // CAL-0002 starts in update agent mode and can jump to the BSL from there.
            UpdateAgent other = UpdateAgent.Open(Device("CAL-0002"));
            Assert.True(other.KillResetVector());
            Assert.True(other.JumpToBSL());
            TIBSLInterface bsl = new TIBSLInterface(WaitForDevice("CAL-0002", TIBSLInterface.VENDOR_ID, TIBSLInterface.PRODUCT_ID));
            bsl.Open();
            Assert.True(bsl.RXPassword(BlankBslPassword)); // the reset vector is part of the BSL password
        }

        [Fact]
        public void UpdateImageCarriesAHeaderWithBothCrcsAndMergesAdjacentBlocks()
        {
            // 0x29B1 is the well-known CRC-16/CCITT-FALSE check value for the ASCII digits 1 to 9.
            // Init must be called before each new computation, as the later uses do.
            Crc16Ccitt crc = new Crc16Ccitt();
            crc.Init();
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal(0x29B1, crc.getCRC());

            // An @ line opens a block at that hex address, and the byte lines after it append to
            // that block, so AA BB and CC form one block. The q line ends reading, which is why
            // the @A000 block never appears.
            DataBlock[] blocks = TIHexReader.ReadLines(new[] { "@9000", "01 02 03", "@8484", "AA BB", "CC", "@FFFE", "00 90", "q", "@A000", "11" });
            Assert.Equal(new uint[] { 0x9000, 0x8484, 0xFFFE }, blocks.Select(b => b.Address));
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, blocks[1].Data);

            // Worked example: the 128-byte header is placed at 0x8404 and ends at 0x8484, where
            // the first data block begins, so the two merge into one 131-byte block. The header
            // holds the product id at offset 0 and, at offset 2, the CRC of all data bytes in
            // address order. Offset 4 holds the block count 3, offset 62 starts one address and
            // length pair per block closed by 0xBEEFBEEF, and offset 126 holds the CRC of the
            // first 126 bytes.
            DataBlock[] image = UpdateAgent.ConvertTIHexBlocks(blocks.ToList(), 0x1001);
            Assert.Equal(new uint[] { 0x8404, 0x9000, 0xFFFE }, image.Select(b => b.Address));
            byte[] header = image[0].Data.Take(128).ToArray();
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, image[0].Data.Skip(128));
            Assert.Equal(0x1001, BitConverter.ToUInt16(header, 0));
            crc.Init();
            crc.ComputeChecksum(new byte[] { 0xAA, 0xBB, 0xCC, 0x01, 0x02, 0x03, 0x00, 0x90 });
            Assert.Equal(crc.getCRC(), BitConverter.ToUInt16(header, 2));
            Assert.Equal(3, BitConverter.ToUInt16(header, 4));
            Assert.Equal(new uint[] { 0x8484, 3, 0x9000, 3, 0xFFFE, 2, 0xBEEFBEEF },
                Enumerable.Range(0, 7).Select(i => BitConverter.ToUInt32(header, 62 + 4 * i)));
            crc.Init();
            crc.ComputeChecksum(header.Take(126).ToArray());
            Assert.Equal(crc.getCRC(), BitConverter.ToUInt16(header, 126));

            // The example's image command writes the product id in decimal on the first line, 4097
            // being 0x1001. The image follows as hex text, which must read back to the same
            // addresses and bytes as the library's own conversion.
            string uabin = Path.GetTempFileName();
            Assert.Equal(0, VALTEVO.Example.Program.Main(new[] { "image", Path.Combine(Here, "firmware.txt"), "4097", uabin }));
            string[] lines = File.ReadAllLines(uabin);
            Assert.Equal("4097", lines[0]);
            DataBlock[] expected = UpdateAgent.ConvertTIHexBlocks(TIHexReader.ReadFile(Path.Combine(Here, "firmware.txt")).ToList(), 4097);
            Assert.Equal(expected.Select(b => b.Address), TIHexReader.ReadLines(lines.Skip(1).ToArray()).Select(b => b.Address));
            Assert.Equal(expected.SelectMany(b => b.Data), TIHexReader.ReadLines(lines.Skip(1).ToArray()).SelectMany(b => b.Data));

            Assert.Equal("invalid file format. cant recognise address: @12G4", Assert.Throws<Exception>(() => TIHexReader.ReadLines(new[] { "@12G4", "00" })).Message);
        }

        [Fact]
        public void ExampleProgramsABlankDeviceThroughTheBslAndItStartsInTheUpdateAgent()
        {
            Assert.Equal(0, VALTEVO.Example.Program.Main(new[] { "bsl", Path.Combine(Here, "firmware.txt") }));
            UpdateAgent ua = UpdateAgent.Open(WaitForDevice("CAL-0003", UAInterface.VENDOR_ID, UAInterface.PRODUCT_ID));
            Assert.Equal(new byte[] { 0x31, 0x40, 0x00, 0x44 }, ua.ReadData(0x8500, 4));
            Assert.False(ua.ValidateFirmware());
        }

        [Fact]
        public void WrongBslPasswordIsRefused()
        {
            // RXPassword demands exactly 32 bytes: 16 bytes throw, 32 zero bytes are refused with
            // false, and the blank password is accepted.
            TIBSLInterface bsl = new TIBSLInterface(Device("CAL-0003"));
            bsl.Open();
            Assert.Throws<ArgumentException>(() => bsl.RXPassword(new byte[16]));
            Assert.False(bsl.RXPassword(new byte[32]));
            Assert.True(bsl.RXPassword(BlankBslPassword));
            Assert.Null(bsl.TXDataBlock(0xFFE0, 32)); // the ROM BSL answers with a message, not data
            bsl.LoadPC(0x4400);
            Assert.Null(bsl.TXDataBlock(0xFFE0, 32)); // the device has left: no answer
        }

        [Fact]
        public void ProductDefinitionsRoundTripAndMapProductIds()
        {
            ConfigInfo info = new ConfigInfo();
            info.Products.Add(new ProductInfo("2002", "Test Pad"));
            info.Fields.Add(new ConfigurationField("Layout", 2, typeof(ushort), 2, (ushort)0, (ushort)2, new[] { new Selection((ushort)1, "German") }, false));
            info.DefaultSets.Add(new DefaultSet("Night", new[] { new DefaultValue(2, (ushort)1, true) }));
            ConfigInfo copy = ConfigInfo.Deserialize(ConfigInfo.Serialize(info));
            Assert.Equal("Test Pad", copy.Products[0].Name);
            Assert.Equal((ushort)2, copy.Fields[0].MaxValue);
            Assert.Equal("German", copy.Fields[0].Values[0].Name);
            Assert.Equal((ushort)1, copy.DefaultSets[0].DefaultValues[0].Value);

            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Here, "DeviceData", "ButtonPanel.xml"), Path.Combine(folder, "ButtonPanel.xml"));
            File.WriteAllText(Path.Combine(folder, "TestPad.xml"), ConfigInfo.Serialize(info), ConfigInfo.Encoding);
            DeviceManager manager = new DeviceManager();
            Assert.True(manager.ReadConfigs(folder));
            // Each file in the folder is read, and its products are keyed by the product string
            // taken as hex. So "2002" lands under 0x2002, next to the copied button panel under
            // 0x1001.
            Assert.Equal("Test Pad", manager.KnownDeviceTypes[0x2002].Products[0].Name);
            Assert.Equal("CALRENOR Button Panel", manager.KnownDeviceTypes[0x1001].Products[0].Name);
        }

        private static HidDevice Device(string serial)
        {
            return DeviceManager.GetDevices().First(d => DeviceInterface.GetSerial(d) == serial);
        }

        /// <summary>CALRENORDevice.WaitForMode, while the device list is updated as WM_DEVICECHANGE would have it.</summary>
        private static bool WaitForMode(DeviceManager manager, CALRENORDevice device, DeviceMode mode)
        {
            // The flag ends the refresh loop, and the thread is joined before returning so no list
            // update runs after the wait, which is bounded at 10 seconds.
            bool waiting = true;
            Thread updater = new Thread(() =>
            {
                while (waiting)
                {
                    manager.UpdateDeviceList();
                    Thread.Sleep(100);
                }
            });
            updater.Start();
            bool found = device.WaitForMode(mode, 10000);
            waiting = false;
            updater.Join();
            return found;
        }

        private static HidDevice WaitForDevice(string serial, int vendorId, int productId)
        {
            // Polls every 50 ms and fails the test, naming the serial, once 10 seconds have
            // passed.
            Stopwatch watch = Stopwatch.StartNew();
            HidDevice found;
            while ((found = HidDevices.Enumerate(vendorId, productId).FirstOrDefault(d => DeviceInterface.GetSerial(d) == serial)) == null)
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, serial + " did not come up");
                Thread.Sleep(50);
            }
            return found;
        }
    }
}

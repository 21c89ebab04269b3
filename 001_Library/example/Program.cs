using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HidLibrary;
using VALTEVO.TIBSL;

namespace VALTEVO.Example
{
    /// <summary>
    /// The library's example: lists the attached devices, builds an update image (.uabin) from a TI-TXT file,
    /// and programs a blank device through the TI USB BSL.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the command is empty, which matches nothing and falls through to
            // the usage text.
            string command = args.Length > 0 ? args[0] : "";
            // Each command needs an exact argument count. Anything else prints the usage and exits
            // with 2.
            if (command == "list" && args.Length == 1)
                List();
            else if (command == "image" && args.Length == 4)
                WriteImage(args[1], ushort.Parse(args[2]), args[3]);
            else if (command == "bsl" && args.Length == 2)
                return ProgramBlankDevice(args[1]) ? 0 : 1;
            else
            {
                Console.WriteLine("usage: Example.exe list | image <TI-TXT file> <product id> <file.uabin> | bsl <TI-TXT file>");
                return 2;
            }
            return 0;
        }

        private static void List()
        {
            DeviceManager manager = new DeviceManager();
            manager.ReadConfigs(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceData"));
            manager.UpdateDeviceList();
            foreach (CALRENORDevice device in manager.Devices.Values)
                Console.WriteLine(device.Name + " - " + device.Serial + " (" + device.Mode + ")");
        }

        /// <summary>Writes the image as the configurator reads it: the compatible product id, then the blocks as TI-TXT.</summary>
        private static void WriteImage(string tiTxtPath, ushort productId, string uabinPath)
        {
            // ConvertTIHexBlocks sorts the list it is given and adds a header block to it, so it
            // gets a new list from ToList instead of the reader's array.
            DataBlock[] blocks = UpdateAgent.UpdateAgent.ConvertTIHexBlocks(TIHexReader.ReadFile(tiTxtPath).ToList(), productId);
            StringBuilder text = new StringBuilder();
            text.AppendLine(productId.ToString());
            foreach (DataBlock block in blocks)
            {
                text.AppendLine("@" + block.Address.ToString("X4"));
                // Each data line holds at most 16 bytes. A 20-byte block gives one line of 16
                // bytes and one of 4.
                for (int i = 0; i < block.Data.Length; i += 16)
                    text.AppendLine(BitConverter.ToString(block.Data, i, Math.Min(16, block.Data.Length - i)).Replace('-', ' '));
            }
            // The "q" line ends the TI-TXT data.
            text.AppendLine("q");
            File.WriteAllText(uabinPath, text.ToString());
            Console.WriteLine("Wrote " + blocks.Length + " blocks for product " + productId + " to " + uabinPath);
        }

        private static bool ProgramBlankDevice(string tiTxtPath)
        {
            DataBlock[] image = TIHexReader.ReadFile(tiTxtPath);
            // The same 32-byte password is sent to both the ROM BSL and the RAM BSL. RXPassword
            // rejects any other length.
            byte[] blankPassword = Enumerable.Repeat((byte)0xFF, 32).ToArray();

            TIBSLInterface bsl = OpenBsl();
            if (bsl == null || !bsl.RXPassword(blankPassword))
                return Fail("No blank device found, or its BSL refused the password.");
            // RAMBSL is TI-TXT text, so it is split into lines for the reader. Both CRLF and LF
            // endings are accepted.
            foreach (DataBlock block in TIHexReader.ReadLines(TIBSLInterface.RAMBSL.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)))
                bsl.RXDataBlockFast(block);
            // Starting the RAM BSL ends this connection, so the handle is closed and the device is
            // opened again below.
            bsl.LoadPC(TIBSLInterface.rambslstart);
            bsl.Close();

            // the RAM BSL comes up as a new USB device
            bsl = OpenBsl();
            if (bsl == null || !bsl.RXPassword(blankPassword))
                return Fail("The RAM BSL did not come up.");
            // Erasing comes before writing. Each block is then read back and compared byte for
            // byte.
            bsl.MassErase();
            foreach (DataBlock block in image)
                bsl.RXDataBlockFast(block);
            foreach (DataBlock block in image)
            {
                byte[] read = bsl.TXDataBlock(block.Address, (short)block.Data.Length);
                if (read == null || !read.SequenceEqual(block.Data))
                    return Fail("Verification failed at 0x" + block.Address.ToString("X4"));
            }
            Console.Write("BSL version: ");
            TIBSLInterface.print(bsl.TXBSLVersion());

            // The block must hold both bytes at 0xFFFE and 0xFFFF. If no block does, First throws
            // after the device has already been programmed.
            DataBlock vectors = image.First(b => b.Address <= 0xFFFE && b.Address + b.Data.Length >= 0x10000);
            // The start address is read as a little-endian word at its offset in the block. A
            // block at 0xFF80 gives offset 0x7E.
            ushort start = BitConverter.ToUInt16(vectors.Data, (int)(0xFFFE - vectors.Address));
            bsl.LoadPC(start);
            bsl.Close();
            Console.WriteLine("Programmed and verified " + image.Length + " blocks; started at 0x" + start.ToString("X4"));
            return true;
        }

        /// <summary>Opens the first device in BSL mode, waiting up to 10 s for one to enumerate.</summary>
        private static TIBSLInterface OpenBsl()
        {
            // 100 attempts with a 100 ms sleep give about 10 s before null is returned.
            for (int i = 0; i < 100; i++)
            {
                HidDevice dev = HidDevices.Enumerate(TIBSLInterface.VENDOR_ID, TIBSLInterface.PRODUCT_ID).FirstOrDefault();
                TIBSLInterface bsl = dev != null ? new TIBSLInterface(dev) : null;
                if (bsl != null && bsl.Open())
                    return bsl;
                Thread.Sleep(100);
            }
            return null;
        }

        private static bool Fail(string message)
        {
            Console.WriteLine(message);
            return false;
        }
    }
}

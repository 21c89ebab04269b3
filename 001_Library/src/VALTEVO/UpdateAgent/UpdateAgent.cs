/*
 * Drives a firmware update over HID. A caller finds and opens the device, then issues commands
 * that each wrap a UARequest in a UAPacket, send it through UAInterface.SendReceive, and check the
 * reply for RS_SUCCESS. Firmware goes through ConvertTIHexBlocks, which adds a header block and
 * merges contiguous blocks; TransmitFirmware then sends each block as a SETADDR followed by WRITE
 * chunks. The address set by SETADDR or SETADDR_DEVINFO is device-side state that later READ and
 * WRITE requests depend on. JumpToBSL, Restart and KillResetVector only send and do not wait for a
 * reply.
 */
using HidLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALTEVO.UpdateAgent
{
    public class UpdateAgent
    {
        /// <summary>
        /// Caps both read and write chunk size. For example, 150 bytes go out as 61, 61 and 28.
        /// </summary>
        private const int UA_MAX_READ_SIZE = 61;
        private UAInterface iface;
        /// <summary>
        /// Overwritten by each command that awaits a reply, except GetChallenge and SendPassword,
        /// which keep their replies local.
        /// </summary>
        private UAPacket lastResponse;


        #region Static Members
        /// <summary>
        /// Private, so instances come only from Open, which passes an interface that is already
        /// open.
        /// </summary>
        private UpdateAgent(UAInterface iface)
        {
            this.iface = iface;
        }

        public static IEnumerable<HidDevice> FindDevices()
        {
            return HidDevices.Enumerate(UAInterface.VENDOR_ID, new int[] { UAInterface.PRODUCT_ID });
        }

        /// <summary>
        /// Makes a single open attempt and returns null if it fails.
        /// </summary>
        public static UpdateAgent Open(HidDevice dev)
        {
            UAInterface iface = new UAInterface(dev);
            if (iface.Open())
                return new UpdateAgent(iface);

            return null;
        }

        /// <summary>
        /// Creates instance of UpdateAgent and opens device. If after specified number of seconds device couldnt be opened it
        /// gives up and returns null.
        /// </summary>
        /// <param name="dev">HidDevice that is in update agent mode</param>
        /// <param name="timeout">timeout in seconds</param>
        /// <returns>null if couldnt open otherwise instance of UpdateAgent</returns>
        public static UpdateAgent Open(CALRENORDevice dev, int timeout)
        {
            // Builds a fresh UAInterface on every attempt and sleeps one second after each try,
            // including the successful one. The do-while guarantees at least one attempt, so a
            // timeout of 0 still tries once. A timeout of 5 allows roughly five attempts.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            UAInterface iface =null;
            bool success = false;
            do
            {
                iface = new UAInterface(dev.HidDevice);
                    
                success = iface.Open();
                System.Threading.Thread.Sleep(1000);
            } while (!success && sw.ElapsedMilliseconds < timeout * 1000);

            sw.Stop();

            if (success)
                return new UpdateAgent(iface);

            return null;
        }
        #endregion


        #region Utils
        /// <summary>
        /// Builds the device-info record: the product ID in machine byte order, 124 zero bytes,
        /// then the CRC16-CCITT bytes computed over those preceding bytes. GetProductID reads the
        /// product ID back from the start of this record.
        /// </summary>
        private static byte[] createDeviceInfo(ushort productID)
        {
            Crc16Ccitt crc = new Crc16Ccitt();

            List<byte> data = new List<byte>();

            data.AddRange(System.BitConverter.GetBytes(productID));

            byte[] temp = new byte[124];
            for (int i = 0; i < temp.Length; i++)
                temp[i] = 0;
            data.AddRange(temp);

            crc.ComputeChecksum(data.ToArray());
            data.AddRange(System.BitConverter.GetBytes(crc.getCRC()));

            return data.ToArray();
        }

        /// <summary>
        /// Sorts and then extends the caller's list in place. The header holds the product ID, a
        /// CRC over all block data, the block count, 56 reserved bytes, an eight-slot table of
        /// address and length, and a final CRC. It is stored at 0x8404.
        /// </summary>
        public static DataBlock[] ConvertTIHexBlocks(List<DataBlock> tihexBlocks, ushort productID)
        {
            tihexBlocks.Sort();

            Crc16Ccitt crc = new Crc16Ccitt();

            // create firmware header
            List<byte> data = new List<byte>();

            data.AddRange( BitConverter.GetBytes( productID ) );
            
            // A single Init before the loop makes the CRC run over the concatenation of every
            // block's data in sorted order.
            crc.Init();
            for (int i = 0; i < tihexBlocks.Count; ++i )
              crc.ComputeChecksum( tihexBlocks[i].Data );

            data.AddRange(BitConverter.GetBytes(crc.getCRC()));

            data.AddRange(BitConverter.GetBytes((ushort)tihexBlocks.Count));

            // pad reserved
            byte[] temp = new byte[8 * 7];
            for (int i = 0; i < temp.Length; i +=2)
            {
                temp[i] = 0xEF;
                temp[i+1] = 0xBE;
            }
            data.AddRange(temp);

            // The table has exactly eight slots. Blocks beyond the eighth are counted but not
            // listed, and empty slots get the 0xEF, 0xBE filler.
            for (int i = 0; i < 8; ++i )
            {
                if( tihexBlocks.Count > i )
                {
                    data.AddRange(BitConverter.GetBytes(tihexBlocks[i].Address));
                    data.AddRange(BitConverter.GetBytes((uint)tihexBlocks[i].Data.Length));
                }
                else
                {
                    byte[] t = new byte[8];
                    for (int k = 0; k < t.Length; k += 2)
                    {
                        t[k] = 0xEF;
                        t[k + 1] = 0xBE;
                    }
                    data.AddRange(t);
                }
            }

            // Re-initialises so the header CRC covers only the header bytes built so far.
            crc.Init();
            crc.ComputeChecksum(data.ToArray());

            data.AddRange(BitConverter.GetBytes(crc.getCRC()));

            DataBlock headerBlock = new DataBlock( 0x8404, data.ToArray() );
            tihexBlocks.Add(headerBlock);

            // A second sort places the header block among the firmware blocks so it can merge with
            // a neighbour it touches.
            tihexBlocks.Sort();
            
            // compress data into largest consecutive blocks possible
            List<DataBlock> compressedBlocks = new List<DataBlock>();

            List<byte> tempData = new List<byte>();
            // The list holds at least the header block at this point, so index 0 exists.
            uint address = tihexBlocks[0].Address;
            tempData.AddRange(tihexBlocks[0].Data);

            for( int i=1; i<tihexBlocks.Count; ++i )
            {
                DataBlock lastBlock = tihexBlocks[i - 1];
                DataBlock curBlock = tihexBlocks[i];

                // check if next blocks data starts where the last one ends, or if there is padding
                if (curBlock.Address != lastBlock.Address + lastBlock.Data.Length)
                {
                    // A gap starts a new output block. For example, 0x8000 with 0x100 bytes
                    // followed by 0x8100 merges into one block, but a following block at 0x8300
                    // starts a new one.
                    compressedBlocks.Add(new DataBlock(address, tempData.ToArray()));

                    address = curBlock.Address;
                    tempData.Clear();
                }

                tempData.AddRange(curBlock.Data);
            }

            compressedBlocks.Add(new DataBlock(address, tempData.ToArray()));

            return compressedBlocks.ToArray();
        }
        #endregion


        #region UpdateAgent Commands
        public bool WipeFirmware()
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_WIPE_FIRMWARE)).RawPacketData));
            return (lastResponse.Response == UAResponse.RS_SUCCESS);
        }

        /// <summary>
        /// Sends data in chunks and stops at the first rejected chunk, so earlier chunks stay
        /// written. Empty data sends nothing and returns true.
        /// </summary>
        private bool writeData(byte[] data)
        {
            for (int i = 0; i < data.Length; i += UA_MAX_READ_SIZE)
            {
                lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_WRITE, data.Skip(i).Take(UA_MAX_READ_SIZE).ToArray())).RawPacketData));

                if (lastResponse.Response != UAResponse.RS_SUCCESS)
                    return false;
            }
            return true;
        }

        private bool transmitDataBlock(DataBlock bl)
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_SETADDR, BitConverter.GetBytes(bl.Address))).RawPacketData));

            if (lastResponse.Response != UAResponse.RS_SUCCESS)
                return false;

            return writeData(bl.Data);
        }

        /// <summary>
        /// Stops at the first failing block; blocks already sent stay on the device.
        /// </summary>
        public bool TransmitFirmware(DataBlock[] blocksToTransmit)
        {
            foreach (DataBlock bl in blocksToTransmit)
            {
                if (transmitDataBlock(bl) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Wipes the device info, selects its address, then writes a fresh record. Each step runs
        /// only if the previous one succeeded.
        /// </summary>
        public bool TransmitDeviceInfo(DeviceInfo info)
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_WIPE_DEVINFO)).RawPacketData));

            if (lastResponse.Response != UAResponse.RS_SUCCESS)
                return false;

            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_SETADDR_DEVINFO)).RawPacketData));

            if (lastResponse.Response != UAResponse.RS_SUCCESS)
                return false;

            return writeData(createDeviceInfo(info.ProductID));
        }

        /// <summary>
        /// Selects the device-info address, reads 4 bytes, and decodes the first two as the product
        /// ID written by createDeviceInfo.
        /// </summary>
        public ushort? GetProductID()
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_SETADDR_DEVINFO)).RawPacketData));

            if (lastResponse.Response != UAResponse.RS_SUCCESS)
                return null;

            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_READ, (byte)4)).RawPacketData));

            if (lastResponse.Response != UAResponse.RS_SUCCESS)
                return null;

            return BitConverter.ToUInt16(lastResponse.Data, 0);
        }

        /// <summary>
        /// If SETADDR fails, no read happens and the result is empty. A failed read ends the loop
        /// with a partial result. For example, a size of 130 requests 61, 61 and 8 bytes, and a
        /// size of 0 or less returns empty.
        /// </summary>
        public byte[] ReadData(int address, int size)
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_SETADDR, BitConverter.GetBytes((uint)address))).RawPacketData));

            int readbytes = size;
            List<byte> mem = new List<byte>();
            while (lastResponse.Response == UAResponse.RS_SUCCESS && readbytes > 0)
            {
                byte request_size = (byte)((readbytes > UA_MAX_READ_SIZE) ? UA_MAX_READ_SIZE : readbytes);
                lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_READ, request_size)).RawPacketData));
                if (lastResponse.Response == UAResponse.RS_SUCCESS)
                {
                    readbytes -= request_size;
                    mem.AddRange(lastResponse.Data);
                }
            }

            return mem.ToArray();
        }

        public string GetChallenge()
        {
            UAPacket p = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_PASSWORD_CHALLENGE)).RawPacketData));
            if (p.Response != UAResponse.RS_SUCCESS)
                return null;
            // Takes the first six reply bytes as the ASCII challenge; an error reply gives null.
            return Encoding.ASCII.GetString(p.Data, 0, 6);
        }

        public bool SendPassword(string password)
        {
            // Sends the password as ASCII, cut to 61 bytes so it fits in one request.
            UAPacket p = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_PASSWORD_RESPONSE, Encoding.ASCII.GetBytes(password).Take(UA_MAX_READ_SIZE).ToArray())).RawPacketData));
            return p.Response == UAResponse.RS_SUCCESS ? true : false;
        }

        public bool JumpToBSL()
        {
            // Sends without awaiting a reply, so true reflects only the send.
            return iface.Send((new UAPacket(UARequest.REQ_JUMPTOBSL)).RawPacketData);
        }

        public void Close()
        {
            iface.Close();
        }

        public bool Restart()
        {
            // Like JumpToBSL, this only sends, and its result reflects the send.
            return iface.Send((new UAPacket(UARequest.REQ_RESTART)).RawPacketData);
        }

        public bool KillResetVector()
        {
            return iface.Send((new UAPacket(UARequest.REQ_KILL_RESET_VECTOR)).RawPacketData);
        }

        public bool ValidateFirmware()
        {
            lastResponse = new UAPacket(iface.SendReceive((new UAPacket(UARequest.REQ_VALIDATEFW)).RawPacketData));
            return lastResponse.Response == UAResponse.RS_SUCCESS;
        }
        #endregion
    }

}

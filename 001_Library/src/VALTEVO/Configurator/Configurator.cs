/*
 * Talks to a device in configurator mode over HID. Each request is a one-byte command followed by
 * arguments in BitConverter byte order, and most replies are checked for an echo of the command in
 * their first byte. Open wraps a HidDevice in a ConfiguratorInterface and returns null if it
 * cannot be opened; callers finish with Close. In between they can read and write configuration
 * values, load or store them in flash, unlock manufacturer mode with a password, or read raw
 * memory. Other commands reset the device or start the update agent without waiting for a reply.
 * Each request is one SendReceive exchange, except ReadData, which loops in 62-byte chunks.
 * Selection pairs a value with a display name for lists of choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HidLibrary;

namespace VALTEVO.Configurator {
    public class Configurator {
        /// <summary>
        /// Largest chunk requested per data read, and also the cap on password length in bytes.
        /// </summary>
        private const int MAX_DATA_READ_LEN = 62;

        private ConfiguratorInterface iface;

        private Configurator(ConfiguratorInterface iface) {
            this.iface = iface;
        }

        public static Configurator Open(HidDevice dev) {
            ConfiguratorInterface iface = new ConfiguratorInterface(dev);
            if (iface.Open()) {
                return new Configurator(iface);
            }

            return null;
        }

        public int GetConfigValueCount() {
            byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_COUNT });
            if (bytes == null) {
                return -1;
            }
            // The count is a single reply byte, so it ranges 0 to 255; -1 means no reply arrived.
            // The first byte is not checked here.
            return bytes[1];
        }

        public byte[] ReadConfigValue(ushort index) {
            byte[] bytes = new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_READ };
            // The request is the command byte then the 2-byte index. Index 5 on a little-endian
            // host gives CMD_CFG_READ, 0x05, 0x00.
            byte[] response = iface.SendReceive(bytes.Concat(BitConverter.GetBytes(index)).ToArray());
            if (response == null) {
                   return null;
			}
			// Any other first byte is treated as an error code and thrown with its enum name,
			// which is null for undefined values.
			if (response[0] != (byte)ConfiguratorRequestResponse.CMD_CFG_READ) {
                throw new Exception(Enum.GetName(typeof(ConfiguratorRequestResponse), (ConfiguratorRequestResponse)response[0]));
            }
            // Byte 3 of the reply holds the value length and the value starts at byte 4; bytes 1
            // and 2 are not read.
            byte[] result = new byte[response[3]];
            Array.Copy(response, 4, result, 0, result.Length);
            return result;
        }

        public bool WriteConfigValue(ushort index, byte[] data) {
            var indexBytesConcat = new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_WRITE }.Concat(BitConverter.GetBytes(index));

            // Frame: command, 2-byte index, 1-byte data length, data. A missing reply or a
            // different first byte gives false.
            byte[] bytes = iface.SendReceive(indexBytesConcat.Concat(new byte[] { (byte)data.Length }).Concat(data).ToArray());
            if (bytes == null) {
                return false;
            }
            if (bytes[0] != (byte)ConfiguratorRequestResponse.CMD_CFG_WRITE) {
                return false;
            }
            return true;
        }

        public bool JumpToUpdateAgent() {
            // Only sends: no reply is read, and true is returned whatever Send reports.
            iface.Send(new byte[] { (byte)ConfiguratorRequestResponse.CMD_ENTER_BSL });
            return true;
        }


        public bool LoadConfigFromFlash() {
            byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_LOAD });
            if (bytes == null) {
                return false;
            }
            if (bytes[0] != (byte)ConfiguratorRequestResponse.CMD_CFG_LOAD) {
                return false;
            }
            return true;
        }

        public bool StoreConfigToFlash() {
            byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_STORE });
            if (bytes == null) {
                return false;
            }
            if (bytes[0] != (byte)ConfiguratorRequestResponse.CMD_CFG_STORE) {
                return false;
            }
            return true;
        }

        public bool IsInManufacturerMode() {
            // Sending the password command with no payload serves as a query; byte 1 of the reply
            // is 0x01 while manufacturer mode is active.
            byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_PASSWORD });
            if (bytes == null) {
                return false;
            }
            return bytes[1] == 0x01;
        }

        public bool SendPassword(string password) {
            // Bytes beyond the 62nd are dropped, and non-ASCII characters become '?' under
            // Encoding.ASCII.
            byte[] passwordBytes = Encoding.ASCII.GetBytes(password).Take(MAX_DATA_READ_LEN).ToArray(); // only read first 62 characters
            byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_CFG_PASSWORD }.Concat(passwordBytes).ToArray());
            if (bytes == null) {
                return false;
            }
            return bytes[1] == 0x01;
        }

        public void KillResetVector() {
            iface.Send(new byte[] { (byte)ConfiguratorRequestResponse.CMD_KILL_RESET_VECTOR });
        }

        public void Reset() {
            iface.Send(new byte[] { (byte)ConfiguratorRequestResponse.CMD_RESET });
        }

        public byte[] ReadData(int address, int size) {
            List<byte> data = new List<byte>();
            int toReadCnt = size;
            while (toReadCnt > 0) {
                // Splits the read into requests of at most 62 bytes, advancing the address by each
                // length: size 130 is fetched as 62, 62 and 6. Any failed chunk returns null and
                // discards what was already read. A size of 0 or below returns an empty array.
                byte requestLen = (byte)(toReadCnt > MAX_DATA_READ_LEN ? MAX_DATA_READ_LEN : toReadCnt);
                // Request: command, 4-byte address, 1-byte length. The reply data follows the
                // echoed command byte.
                byte[] bytes = iface.SendReceive(new byte[] { (byte)ConfiguratorRequestResponse.CMD_DATA_READ }.Concat(BitConverter.GetBytes((UInt32)address)).Concat(new byte[] { requestLen }).ToArray());
                if (bytes == null || bytes[0] != (byte)ConfiguratorRequestResponse.CMD_DATA_READ) {
                    return null;
				}
                data.AddRange(bytes.Skip(1).Take(requestLen));
                toReadCnt -= requestLen;
                address += requestLen;
            }
            return data.ToArray();
        }

        public void Close() {
            iface.Close();
        }
    }

    [Serializable]
    public class Selection {
        public object Value;
        public string Name;

        public Selection() {
        }
        public Selection(object value, string name) {
            Value = value;
            Name = name;
        }
    }
}

/*
 * Wraps a HidLibrary device for request/response traffic. Send copies a command into one output
 * report, Receive returns the data of the next input report, and SendReceive chains the two,
 * giving null when either step fails. Open and Close pass straight through to the HID handle, and
 * Send and Receive throw if it is not open. GetSerial reads the device's serial string.
 * ConfiguratorInterface adds only a vendor ID.
 */
using System;
using System.Text;
using HidLibrary;
using VALTEVO.Configurator;

namespace VALTEVO {
    public class DeviceInterface {
        protected HidDevice hidDevice;
        /// <summary>
        /// Passed to both WriteReport and ReadReport, so each half of an exchange waits at most
        /// this long.
        /// </summary>
        protected int timeout = 1;

        public DeviceInterface(HidDevice hidDevice) {
            this.hidDevice = hidDevice;
        }

        public static string GetSerial(HidDevice dev) {
            byte[] serialNumberBytes;
            if (dev.ReadSerialNumber(out serialNumberBytes)) {
                // Trims trailing zero padding from the UTF-16LE serial. For bytes 'A',0,'B',0,0,0
                // the loop stops at index 2 with endOffset 4, giving "AB".
                int endOffset = serialNumberBytes.Length - 1;
                for(int i = serialNumberBytes.Length - 1; i > 0; i--) {
                    if(serialNumberBytes[i] != 0) break;
                    endOffset = i + 1;
                }
                return new string(Encoding.Unicode.GetChars(serialNumberBytes, 0, endOffset));
            } else {
                return null;
            }
        }

        public bool Open() {
            hidDevice.OpenDevice();
            return hidDevice.IsOpen;
        }
        public bool IsOpen {
            get {
                return hidDevice.IsOpen;
            }
        }
        public void Close() {
            hidDevice.CloseDevice();
        }

        public virtual bool Send(byte[] data) {
            if (!hidDevice.IsOpen) {
                throw new Exception("cannot send/receive. device not open.");
            } else {
                HidReport report = hidDevice.CreateReport();
                report.ReportId = 0x3F;
                // Data fills the start of the report buffer under report ID 0x3F; the remaining
                // bytes keep whatever CreateReport put there.
                for (int i = 0; i < data.Length; i++) {
                    report.Data[i] = data[i];
                }
                if (hidDevice.WriteReport(report, timeout) == false) {
                    return false;
                }
            }
            return true;
        }

        public virtual byte[] Receive() {
            if (!hidDevice.IsOpen) {
                throw new Exception("cannot send/receive. device not open.");
            } else {
                HidReport report = hidDevice.ReadReport(timeout);
                if (report.ReadStatus == HidDeviceData.ReadStatus.Success) {
                    return report.Data;
                } else {
                    return null;
                }
            }
        }

        public byte[] SendReceive(byte[] data) {
            if (Send(data)) {
                return Receive();
            } else {
				return null;
			}
        }

    }


    public class ConfiguratorInterface : DeviceInterface {
        public const int VENDOR_ID = 0x25CB;


        public ConfiguratorInterface(HidDevice dev)
            : base(dev) {
        }
    }
}

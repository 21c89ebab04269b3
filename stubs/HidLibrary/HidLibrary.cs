// Stand-in for the HidLibrary package, which the registry here does not serve: only the types and members that
// the project calls. There is no USB device here either, so the devices it finds are the simulated ones of
// SimulatedDevices.cs, read from SimulatedDevices.txt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HidLibrary
{
    public class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            return SimulatedDevices.Attached()
                .Where(d => d.VendorId == vendorId && (productIds.Length == 0 || productIds.Contains(d.ProductId)))
                .Select(d => new HidDevice(d)).ToList();
        }
    }

    public class HidDeviceAttributes
    {
        public int VendorId { get; internal set; }
        public int ProductId { get; internal set; }
        public string ProductHexId { get { return ProductId.ToString("X4"); } }
    }

    public class HidDeviceCapabilities
    {
        public short Usage { get; internal set; }
        public short UsagePage { get; internal set; }
    }

    public class HidDeviceData
    {
        public enum ReadStatus
        {
            Success,
            WaitTimedOut,
            NotConnected
        }
    }

    public class HidReport
    {
        public byte ReportId { get; set; }
        public byte[] Data { get; set; }
        public HidDeviceData.ReadStatus ReadStatus { get; set; }
    }

    public class HidDevice
    {
        private readonly SimulatedDevice device;
        private readonly int generation;
        private int opened;

        internal HidDevice(SimulatedDevice device)
        {
            this.device = device;
            generation = device.Generation;
            DevicePath = device.Path;
            Attributes = new HidDeviceAttributes { VendorId = device.VendorId, ProductId = device.ProductId };
            Capabilities = new HidDeviceCapabilities { Usage = 1, UsagePage = unchecked((short)0xFF00) };
        }

        public HidDeviceAttributes Attributes { get; private set; }
        public HidDeviceCapabilities Capabilities { get; private set; }
        public string DevicePath { get; private set; }

        /// <summary>Open while any of its users has it open: the program opens one HidDevice from several threads.</summary>
        public bool IsOpen
        {
            get { lock (this) return opened > 0; }
        }

        /// <summary>False once the device has left or re-enumerated in another mode.</summary>
        public bool IsConnected { get { return device.IsConnected(generation); } }

        public void OpenDevice()
        {
            lock (this)
                if (IsConnected)
                    opened++;
        }

        public void CloseDevice()
        {
            lock (this)
                opened = Math.Max(opened - 1, 0);
        }

        public HidReport CreateReport()
        {
            return new HidReport { Data = new byte[SimulatedDevice.ReportLength] };
        }

        public bool WriteReport(HidReport report, int timeout)
        {
            return IsOpen && device.Request(generation, report.Data);
        }

        public HidReport ReadReport(int timeout)
        {
            byte[] answer = IsOpen ? device.TakeAnswer(generation) : null;
            HidDeviceData.ReadStatus status = answer != null ? HidDeviceData.ReadStatus.Success
                : IsConnected ? HidDeviceData.ReadStatus.WaitTimedOut : HidDeviceData.ReadStatus.NotConnected;
            return new HidReport { ReportId = 0x3F, Data = answer ?? new byte[0], ReadStatus = status };
        }

        /// <summary>The serial number string as Windows hands it over: UTF-16, zero-padded to 254 bytes.</summary>
        public bool ReadSerialNumber(out byte[] data)
        {
            data = new byte[254];
            Encoding.Unicode.GetBytes(device.Serial).CopyTo(data, 0);
            return IsConnected;
        }
    }
}

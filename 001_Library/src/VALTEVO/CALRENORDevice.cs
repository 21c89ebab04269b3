/*
 * Represents one attached HID unit, keyed by its serial. It sorts the unit into normal,
 * update-agent or BSL mode by vendor and product ID, then takes a configuration description and
 * display name from the manager's table of known device types. The constructor runs Update once,
 * and each later Update swaps in a new HidDevice for the same serial and recomputes everything.
 * WaitForMode and Update share the reset event, the waiting flag and the target mode. A thread
 * blocks in WaitForMode until a later Update reports the requested mode or the timeout ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using VALTEVO.Configurator;
using VALTEVO.TIBSL;
using VALTEVO.UpdateAgent;
using HidLibrary;

namespace VALTEVO {
    public class CALRENORDevice : IComparer<CALRENORDevice> {
        private string name;
        private ConfigInfo configInfo;
        private DeviceMode mode;

        private HidDevice hidDevice;
        private string serial;
        private DeviceManager manager;
        private DateTime removalTime;

        private ushort? pid;

        /// <summary>
        /// Raised by WaitForMode and cleared by Update, which can run on a different thread from
        /// the waiter.
        /// </summary>
        private volatile bool waiting;
        private ManualResetEvent resetEvent;
        private DeviceMode modeToWaitFor;
        
        public ushort? Pid {
            get {
                return pid;
            }
        }

        public DateTime RemovalTime {
            get {
                return removalTime;
            }
            set {
                removalTime = value;
            }
        }

        public CALRENORDevice(DeviceManager manager, HidDevice dev, string serial) {
            this.manager = manager;
            this.serial = serial;

            resetEvent = new ManualResetEvent(false);

            Update(dev);
        }

        public bool WaitForMode(DeviceMode mode, int timeout) {
            // Clearing the event first stops a signal left from an earlier wait from ending this
            // one. The target mode is stored before waiting is raised, so Update never compares
            // against a stale target.
            resetEvent.Reset();
            modeToWaitFor = mode;
            waiting = true;
            // Gives false when the timeout, in milliseconds, passes without an Update reaching the
            // requested mode.
            bool success = resetEvent.WaitOne(timeout);
            System.Console.WriteLine("found: " + success + "  IsConnected: " + hidDevice.IsConnected);
            return success;
        }
        public void Update(HidDevice dev) {
            hidDevice = dev;
            configInfo = null;
            pid = null;
            name = string.Empty;
            UpdateAgent.UpdateAgent ua;
            // For the update-agent product ID, the real product ID comes from querying the agent.
            // Any other product under this vendor is normal mode and uses its USB product ID
            // directly. A BSL device gets no pid. If no branch matches, mode keeps its earlier
            // value.
            if (dev.Attributes.VendorId == UAInterface.VENDOR_ID) {
                if (dev.Attributes.ProductId == UAInterface.PRODUCT_ID) {
                    mode = DeviceMode.UpdateAgent;
                    ua = UpdateAgent.UpdateAgent.Open(dev);
                    // If the agent cannot be opened, pid stays null and the device is later named
                    // as unknown.
                    if (ua != null) {
                        pid = ua.GetProductID();
                        ua.Close();
                    }
                }
                else {
                    mode = DeviceMode.Normal;
                    pid = (ushort)dev.Attributes.ProductId;
                }
            } else if (dev.Attributes.VendorId == TIBSLInterface.VENDOR_ID && dev.Attributes.ProductId == TIBSLInterface.PRODUCT_ID) {
                mode = DeviceMode.BSL;
            }
            string pidHexStr;
            StringBuilder nameBuilder = new StringBuilder();
            // Products are matched by four-digit upper-case hex: pid 0x01AF becomes "01AF" and
            // also matches a stored "01af". The first match wins, and no match leaves name empty.
            if (pid.HasValue && manager.KnownDeviceTypes.ContainsKey(pid.Value)) {
                configInfo = manager.KnownDeviceTypes[pid.Value];
                pidHexStr = pid.Value.ToString("X04");
                foreach (ProductInfo info in configInfo.Products) {
                    if (pidHexStr.Equals(info.Pid.ToUpper())) {
                        name = info.Name;
                        break;
                    }
                }
            }

            // A known type gets the product name, plus " [UA]" in update-agent mode. A known pid
            // with no matching product still takes this branch, so the name can be just "" or "
            // [UA]".
            if (configInfo != null) {
                nameBuilder.Append(this.name);
                if (this.mode == DeviceMode.UpdateAgent) {
                    nameBuilder.Append(" [UA]");
                }
            } else {
                switch (this.mode) {
                    case DeviceMode.BSL:
                        nameBuilder.Append("Blank device");
                        break;
                    case DeviceMode.UpdateAgent:
                        nameBuilder.Append("Unknown device [UA]");
                        break;
                    case DeviceMode.Normal:
                        nameBuilder.Append("Unknown device");
                        break;
                }
            }

            this.name = nameBuilder.ToString();
            // A pending WaitForMode is signalled only after all fields are updated. Clearing
            // waiting means each wait is released once.
            if (modeToWaitFor == mode && waiting) {
                waiting = false;
                resetEvent.Set();
            }
        }

        public string Name {
            get {
                return name;
            }
        }

        public string Serial {
            get {
                return serial;
            }
        }

        public ConfigInfo ConfigInfo {
            get {
                return configInfo;
            }
        }
        public DeviceMode Mode {
            get {
                return mode;
            }
        }
        public HidDevice HidDevice {
            get {
                return hidDevice;
            }
        }

        /// <summary>
        /// Orders by serial using culture-sensitive string.CompareTo; a null serial on x throws.
        /// </summary>
        public int Compare(CALRENORDevice x, CALRENORDevice y) {
            return x.Serial.CompareTo(y.Serial);
        }
    }
}

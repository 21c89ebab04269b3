/*
 * Keeps two registries: supported device configurations keyed by product ID, and attached HID
 * devices keyed by serial. ReadConfigs fills the first from every XML file in a folder.
 * UpdateDeviceList enumerates matching HID devices and creates or refreshes a CALRENORDevice per
 * serial. A device that disappears is only dropped after it has been absent for 30 seconds. A
 * mutex-guarded flag lets one update run at a time, and both dictionaries are handed out directly
 * through their properties, so callers see the live contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HidLibrary;

using VALTEVO.Configurator;
using VALTEVO.TIBSL;
using VALTEVO.UpdateAgent;

using System.Windows.Forms;

namespace VALTEVO
{
    public class DeviceManager
    {
        /// <summary>
        /// Product ID parsed from hex to the config that lists it; one ConfigInfo appears under
        /// each of its parseable product IDs.
        /// </summary>
        private Dictionary<Int32, ConfigInfo> knownDeviceTypes;

        /// <summary>
        /// Keyed by the serial from DeviceInterface.GetSerial; entries outlive an unplug until the
        /// grace period in UpdateDeviceList expires.
        /// </summary>
        private Dictionary<string, CALRENORDevice> devices;
        public Dictionary<string, CALRENORDevice> Devices { get { return devices; } }

        /// <summary>
        /// True while an UpdateDeviceList pass runs; read and written only while holding the mutex.
        /// </summary>
        private bool updateInProgress;

        Mutex mutex;

        public DeviceManager()
        {
            knownDeviceTypes = new Dictionary<int, ConfigInfo>();
            devices = new Dictionary<string, CALRENORDevice>();
            this.mutex = new Mutex();
        }

        public Dictionary<Int32, ConfigInfo> KnownDeviceTypes { get { return knownDeviceTypes; } }
        /// <summary>
        /// Reads the configs into memory
        /// </summary>
        public bool ReadConfigs(string deviceDataPath)
        {
            // assume all configs are valid
            String[] files = Directory.GetFiles(deviceDataPath, "*.xml");
            // Directory.GetFiles sits outside the try, so a missing folder throws to the caller.
            // Inside the loop, any failure shows a message box and returns false at once, leaving
            // later files unread and entries from earlier files in place.
            foreach (string file in files)
            {
                try
                {
                    string text = File.ReadAllText(file, ConfigInfo.Encoding);
                    ConfigInfo cInfo = ConfigInfo.Deserialize(text);
                    foreach (ProductInfo pInfo in cInfo.Products)
                    {
                        int pid;
                        // HexNumber takes bare hex digits, so "1A" gives 26, while a Pid with a
                        // "0x" prefix or other text fails to parse and that product is skipped
                        // without error.
                        if (Int32.TryParse(pInfo.Pid, System.Globalization.NumberStyles.HexNumber, null, out pid) == true)
                        {
                            // Add throws when a product ID is already known, even from another
                            // file; the catch below turns that into a message and a false result.
                            knownDeviceTypes.Add(pid, cInfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Could not load config file: " + file + "\n" + e.Message+e.StackTrace);
                    return false;
                }
            }
            return true;
        }

        public static List<HidDevice> GetDevices()
        {
            List<HidDevice> ret = new List<HidDevice>();
            // The unchecked cast is needed because 0xFFFFFF00 is larger than int.MaxValue and
            // would not otherwise compile as an int.
            ret.AddRange(HidDevices.Enumerate(UAInterface.VENDOR_ID).
                Where(dev => dev.Capabilities.Usage == 1 && dev.Capabilities.UsagePage == unchecked((int)0xFFFFFF00)));
            ret.AddRange(HidDevices.Enumerate(TIBSLInterface.VENDOR_ID, TIBSLInterface.PRODUCT_ID));

            return ret;
        }

        public void UpdateDeviceList()
        {
            // Checking and setting the flag under the mutex stops two threads from both starting a
            // pass; the losing call returns at once rather than waiting for the running one.
            mutex.WaitOne();
            bool updateMaybeLocked = this.updateInProgress;
            if (!this.updateInProgress)
                this.updateInProgress = true;
            mutex.ReleaseMutex();
            if (updateMaybeLocked) return;

            try
            {
                List<HidDevice> available = new List<HidDevice>();
                available.AddRange(HidDevices.Enumerate(UAInterface.VENDOR_ID).
                    Where(dev => dev.Capabilities.Usage == 1 && dev.Capabilities.UsagePage == unchecked((int)0xFFFFFF00)));
                available.AddRange(HidDevices.Enumerate(TIBSLInterface.VENDOR_ID, TIBSLInterface.PRODUCT_ID));

                List<String> availableSerials = new List<string>();

                foreach (HidDevice dev in available)
                {
                    // A device with no readable serial is neither added nor counted as available,
                    // so a previously known entry for it ages out below.
                    String key = DeviceInterface.GetSerial(dev);
                    if (key != null)
                    {
                        availableSerials.Add(key);
                        // add the device
                        if (!devices.ContainsKey(key))
                        {
                            devices.Add(key, new CALRENORDevice(this,  dev, key));
                        }
                        else if (devices[key].HidDevice.DevicePath != dev.DevicePath)
                        {
                            devices[key] = new CALRENORDevice(this, dev, key);
                        }

                        CALRENORDevice thisDev = devices[key];
                        // MaxValue means "present"; the removal loop treats any stamp later than
                        // now as not yet marked.
                        thisDev.RemovalTime = DateTime.MaxValue;
                        thisDev.Update(dev);
                    }
                }

                DateTime now = DateTime.Now;
                TimeSpan gracePeriod = new TimeSpan(0, 0, 30);
                List<String> removed = new List<string>();
                // The first pass that misses a device stamps it with now; a later pass removes it
                // once the stamp is over 30 s old. Example: missed at t=0, kept at t=20 s, removed
                // at the first pass after t=30 s; if it reappears in between, its stamp is reset
                // to MaxValue.
                foreach (string key in devices.Keys)
                {
                    if (!availableSerials.Contains(key))
                    {
                        // this device is not avaalble mark where it's been removed
                        if (devices[key].RemovalTime > now)
                        {
                            devices[key].RemovalTime = now;
                        }
                        // it's already marked for removal check grace period
                        else if (devices[key].RemovalTime < now - gracePeriod)
                        {
                            removed.Add(key);
                        }
                    }
                }

                // Removal is deferred to this second loop because removing from a Dictionary while
                // enumerating its Keys throws InvalidOperationException.
                foreach (string key in removed)
                {
                    devices.Remove(key);
                }
            }
            finally
            {
                // Runs even when enumeration throws, so a failed pass does not block every later
                // call.
                mutex.WaitOne();
                this.updateInProgress = false;
                mutex.ReleaseMutex();
            }
        }
    }

}

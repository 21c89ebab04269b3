/*
 * Pairs a device serial and a target mode with a ManualResetEvent that starts unsignaled, so a
 * waiter can block on WaitLock until another thread sets it. The class itself never sets or resets
 * the event.
 */
using System.Threading;

namespace VALTEVO {
	public class DeviceWaitLock {
        private string serial;
        private ManualResetEvent waitLock;
        private DeviceMode mode;

        public DeviceWaitLock(string serial, DeviceMode mode) {
            waitLock = new ManualResetEvent(false);
            this.serial = serial;
            this.mode = mode;
        }

        public string Serial {
            get {
                return serial;
            }
        }

        public ManualResetEvent WaitLock {
            get {
                return waitLock;
            }
        }
        public DeviceMode Mode {
            get {
                return mode;
            }
        }
    }
}

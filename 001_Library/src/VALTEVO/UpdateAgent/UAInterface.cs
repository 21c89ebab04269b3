/*
 * Holds the HID vendor and product IDs that identify the update-agent device and sets the base
 * interface timeout to 20000.
 */
using HidLibrary;

namespace VALTEVO.UpdateAgent
{
    public class UAInterface : DeviceInterface
    {
        public const int VENDOR_ID = 0x25BB;
        public const int PRODUCT_ID = 0xFF;

        public UAInterface(HidDevice dev) : base(dev)
        {
            this.timeout = 20000;
        }
    }
}

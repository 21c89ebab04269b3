/*
 * Holds a device's 16-bit product ID, set once in the constructor and exposed read-only.
 */
using System;

namespace VALTEVO.UpdateAgent
{
    public class DeviceInfo
    {
        // Identifier on the Device (part number)
        private UInt16 productID;

        public DeviceInfo(UInt16 productID)
        {
            this.productID = productID;
        }

        public UInt16 ProductID
        {
            get { return productID; }
        }
    }
}

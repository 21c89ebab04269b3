/*
 * Pairs a start address with its bytes; CompareTo compares addresses only, so sorting a list of
 * blocks puts them in ascending address order whatever their data.
 */
using System;

namespace VALTEVO
{
    public class DataBlock : IComparable<DataBlock>
    {
        private UInt32 address;
        private Byte[] data;

        public DataBlock(UInt32 address, Byte[] data)
        {
            this.address = address;
            this.data = data;
        }

        public UInt32 Address { get { return address; } }
        public Byte[] Data { get { return data; } }

        public int CompareTo(DataBlock b)
        {
            return address.CompareTo(b.Address);
        }
    }
}

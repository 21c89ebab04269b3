using System;
using System.Linq;

namespace VALTEVO.UpdateAgent
{
    /// <summary>
    /// The Packet class defines the physical packet interaction on the hardware (the object moved on the bus)
    /// </summary>
    public class UAPacket
    {
        public const byte MAXDATASIZE = 61;
        /// <summary>
        /// Layout: request or response byte, data length byte, then MAXDATASIZE data bytes, 63
        /// bytes in all.
        /// </summary>
        private byte[] raw = new byte[1 + 1 + MAXDATASIZE];

        /// <summary>
        /// Contrcutor for requests: sets up a request packet
        /// </summary>
        /// <param name="req"> The Request byte (UARequest)</param>
        public UAPacket(UARequest req)
        {
            raw[0] = (byte)req;
            raw[1] = 0x00;
            // Unused data bytes are 0xFF and the length stays 0.
            for (int i = 0; i < MAXDATASIZE; i++)
            {
                raw[i + 2] = 0xFF;
            }
        }

        /// <summary>
        /// Constructor for requests with data: sets up a request and fills in the data
        /// </summary>
        /// <param name="req">The Request byte (UARequest)</param>
        /// <param name="data">The Data array, between 0 and 60</param>
        public UAPacket(UARequest req, byte[] data)
        {
            // Up to MAXDATASIZE (61) bytes are accepted. The rest of the data area is padded with
            // 0xFF.
            if (data.Length > MAXDATASIZE)
            {
                throw new ArgumentOutOfRangeException(
                    "Data array size cannot be greater than 60. is " + data.Length);
            }
            raw[0] = (byte)req;
            raw[1] = (byte)data.Length;
            for (int i = 0; i < MAXDATASIZE; i++)
            {
                raw[i + 2] = (byte)(data.Length > i ? data[i] : 0xFF);
            }
        }

        /// <summary>
        /// Constructor for requests with fixed size: sets up a request with the specified data length set
        /// </summary>
        /// <param name="req">The Request byte (UARequest)</param>
        /// <param name="dataLen">The number of data bytes which will be included</param>
        public UAPacket(UARequest req, byte dataLen)
        {
            raw[0] = (byte)req;
            // Only the length is set, for example the number of bytes a REQ_READ asks for. The
            // data area stays 0xFF.
            raw[1] = dataLen;
            for (int i = 0; i < MAXDATASIZE; i++)
            {
                raw[i + 2] = 0xFF;
            }
        }

        /// <summary>
        /// Constructor for responses:
        /// </summary>
        /// <param name="raw"></param>
        public UAPacket(byte[] raw)
        {
            // A null reply becomes an RS_ERROR packet with the timeout code, so callers can test
            // Response without a null check.
            if (raw == null)
            {
                this.raw = new byte[3];
                this.raw[0] = (byte)UAResponse.RS_ERROR;
                this.raw[1] = 0x01; // one data byte: response timeout
                this.raw[2] = (byte)UAErrorEnum.ERROR_RESPONSE_TIMEOUT;
                return;
            }
            // An unknown response byte throws. A known one keeps the caller's array as is, without
            // copying it.
            if (!Enum.IsDefined(typeof(UAResponse), raw[0]))
                throw new ArgumentException("byte 0 is not a UAResponse value");
            
            this.raw = raw;
        }

        public UAResponse Response { get { return (UAResponse)raw[0]; } }
        public byte DataLen { get { return raw[1]; } }
        /// <summary>
        /// Returns at most DataLen bytes, and fewer if the raw array is shorter.
        /// </summary>
        public byte[] Data { get { return raw.Skip(2).Take(DataLen).ToArray(); } }
        public byte[] RawPacketData { get { return raw; } }

        public override string ToString()
        {
            return BitConverter.ToString(raw).Replace('-', ' ').ToUpper();
        }
    }

   
}

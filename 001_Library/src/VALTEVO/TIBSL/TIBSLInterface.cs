/*
 * Exchanges commands with a HID device using length-prefixed frames: Send puts a byte count in
 * front of each payload and Receive strips it from each reply. The command methods build each
 * frame from a TIBSLRequest byte, then a little-endian 24-bit address and, where needed, a length
 * or data bytes. Large transfers are split into chunks that fit the 62-byte buffer.
 * RXDataBlockFast and LoadPC only send, without reading any reply, while RXPassword, TXBSLVersion,
 * TXDataBlock and MassErase go through SendReceive. DeviceManager uses the VENDOR_ID and
 * PRODUCT_ID constants here to find these devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HidLibrary;


namespace VALTEVO.TIBSL
{
    public class TIBSLInterface : DeviceInterface
    {
        public const int VENDOR_ID = 0x2047;
        public const int PRODUCT_ID = 0x200;
        /// <summary>
        /// Payload capacity for write chunks: a 4-byte request and address header leaves 58 data
        /// bytes per chunk.
        /// </summary>
        public const int BSL_BUFFER_SIZE = 62;

        /// <summary>
        /// for updating the firmware
        /// </summary>
        public const string RAMBSL =
@"@2500
00 08 09 39 B2 40 80 5A 5C 01 32 C2 31 40 90 33
B0 13 9E 2C FF 3F 12 01 00 02 00 00 00 08 47 20
00 02 09 01 00 00 00 01 06 00 FF 09 01 A1 01 85
3F 95 3F 75 08 25 01 15 01 09 01 81 02 85 3F 95
3F 75 08 25 01 15 01 09 01 91 02 C0 09 02 29 00
01 01 00 80 32 09 04 00 00 02 03 00 00 00 09 21
01 01 00 01 22 24 00 07 05 81 03 40 00 01 07 05
01 03 40 00 01 FF F2 B0 0F 00 84 23 09 20 C2 93
84 23 03 34 5E 42 20 09 0B 3C 5E 42 22 09 08 3C
C2 93 84 23 03 34 5E 42 C8 23 02 3C 5E 42 88 23
7E F2 C2 4E EA 24 5E 42 EA 24 42 19 4E 10 C2 4E
EA 24 B0 13 3E 2F 3C 40 EA 24 80 00 E2 2E F2 43
02 24 C2 43 10 24 C2 43 21 09 10 01 C2 93 82 23
11 20 5E 42 84 23 7E F0 0F 00 0A 24 5E 93 0E 20
C2 93 84 23 03 34 F2 D2 C8 23 02 3C F2 D2 88 23
80 00 BE 25 F2 D2 20 09 F2 D2 22 09 10 01 C2 93
80 23 04 34 1F 43 D2 D3 3C 09 03 3C 0F 43 D2 C3
3C 09 5E 42 80 23 7E B0 60 00 8F 20 5D 42 81 23
4D 83 80 24 5D 83 6B 24 6D 83 67 24 6D 83 45 24
5D 83 09 24 6D 83 52 24 5D 83 46 24 5D 83 33 24
5D 83 54 24 7A 3C 1F B3 78 28 5E 42 83 23 5E 83
08 24 5E 83 0F 24 7E 80 1F 00 1C 24 5E 83 13 24
6C 3C C2 43 23 09 F2 40 12 00 02 24 3C 40 16 25
80 00 E2 2E C2 43 23 09 F2 40 29 00 02 24 3C 40
4C 25 80 00 E2 2E F2 40 24 00 02 24 3C 40 28 25
80 00 E2 2E C2 43 23 09 F2 40 09 00 02 24 3C 40
5E 25 80 00 E2 2E 1F B3 48 28 B0 13 3E 2F C2 43
EA 24 D2 42 01 24 EB 24 3A 3C F2 D2 22 09 D2 42
82 23 3F 09 80 00 BE 25 F2 D2 22 09 D2 42 82 23
00 24 B0 13 BE 25 D2 43 12 24 10 01 C2 43 23 09
D2 43 02 24 3C 40 00 24 80 00 E2 2E F2 D2 22 09
D2 42 84 23 01 24 80 00 BE 25 80 00 CC 25 5E 42
84 23 7E F0 0F 00 0C 24 5E 93 1B 20 C2 93 84 23
04 34 F2 F0 D7 00 C8 23 03 3C F2 F0 D7 00 88 23
80 00 BE 25 7E 90 80 00 03 20 B0 13 3E 2F 43 3F
7E 90 82 00 02 20 80 00 76 25 F2 D2 20 09 F2 D2
22 09 10 01 3B 15 4C 43 3D 40 56 24 B0 13 48 2F
8F 20 1E 42 D6 24 1F 42 D8 24 7E B0 7F 00 38 20
B2 90 80 00 DE 24 34 20 B0 13 7C 29 B2 40 00 A5
44 01 B2 40 C0 A5 40 01 0D 3C 3A 4D 3B 4D 1F 15
08 16 88 4A 00 00 88 4B 02 00 B2 B2 44 01 FD 2B
2E 52 0F 63 1A 42 D6 24 1B 42 D8 24 3A 50 80 00
0B 63 0F 9B EA 2B 02 20 0E 9A E7 2B 92 42 E2 24
40 01 B0 13 7C 29 B0 13 F4 29 82 43 D6 24 82 43
D8 24 82 43 DA 24 82 43 DC 24 82 43 DE 24 51 3C
92 42 E2 24 44 01 1B 42 E2 24 3B 50 40 00 82 4B
40 01 08 3C 6C 42 2D 53 1E 53 0F 63 4C 93 41 20
1E 53 0F 63 1A 42 DE 24 0B 43 1A 52 D6 24 1B 62
D8 24 0F 9B 03 28 D9 23 0E 9A D7 2F 92 B3 D6 24
06 2C 3A 53 3B 63 0E 9A 18 20 0F 9B 16 20 6A 4D
B0 13 48 2F 0F 20 B0 13 7A 29 1F 15 0B 16 CB 4A
00 00 B0 13 7C 29 1F 15 0B 16 68 4B 4A 98 03 24
5C 43 01 3C 6C 42 1D 53 D1 3F 2B 4D B0 13 48 2F
C9 23 B0 13 7A 29 1F 15 0A 16 8A 4B 00 00 B0 13
7C 29 1F 15 0A 16 28 4A 0B 98 BD 27 5C 43 BB 3F
6C 42 38 17 10 01 1B 15 1E 42 E4 24 5D 4E 03 00
5F 4E 01 00 5A 4E 02 00 8A 10 0A DF 0B 4D 6F 4E
7F 80 10 00 25 24 5F 83 12 24 5F 83 2B 24 5F 83
2F 24 6F 83 23 24 5F 83 3C 24 5F 83 11 24 5F 83
3D 24 5F 83 3E 24 6F 83 43 20 5F 43 12 3C 1E 53
0C 4E B0 13 84 29 4C 93 13 24 7C 40 05 00 3A 3C
B0 13 48 2F 24 20 B0 13 44 27 B0 13 50 2F 08 3C
4F 43 2E 52 0C 4A B0 13 06 2E 2E 3C B0 13 D2 29
4C 43 28 3C 0E 4A 0F 4D 4C 43 B0 13 4C 29 22 3C
B0 13 48 2F 0C 20 4C 43 1F 42 44 01 3F F0 10 00
1F 52 E2 24 3F 50 40 00 82 4F 44 01 13 3C 6C 42
11 3C B0 13 22 2F B0 13 AE 2B 0E 3C B0 13 22 2F
04 3C 2E 42 3C 40 00 25 0D 43 B0 13 28 2C 04 3C
7C 40 07 00 B0 13 04 2F 1A 17 10 01 B0 13 48 2F
12 20 B0 13 7A 29 92 42 E2 24 44 01 1D 42 E2 24
2D 53 82 4D 40 01 1F 15 0D 16 CD 43 00 00 B0 13
7C 29 80 00 F4 29 6C 42 10 01 4C 43 92 B3 44 01
FD 2F 10 01 1B 15 21 83 0D 43 3A 40 E0 FF 0B 4C
3B 50 20 00 7E 4A 7F 4C 0E EF 0D DE 0C 9B FA 23
0D 93 10 20 B1 40 FF 7F 00 00 04 3C 2F 41 3F 53
81 4F 00 00 91 93 00 00 F9 37 B2 40 A5 A5 E0 24
4C 43 04 3C B0 13 D2 29 7C 40 05 00 21 53 1A 17
10 01 B0 13 7C 29 92 42 E2 24 44 01 B0 13 7C 29
1F 42 E2 24 3F 50 06 00 82 4F 40 01 C2 43 E0 FF
B0 13 7C 29 1F 42 E2 24 3F 50 10 00 82 4F 44 01
10 01 5E 42 3E 09 2E B2 02 28 80 00 46 2E A2 B3
08 09 0E 28 3F 40 DF 2E 3F 53 FE 2F B0 13 C4 2D
B0 13 30 2B B2 F0 F9 FF 08 09 A2 D3 02 09 10 01
A2 B2 08 09 08 28 3F 40 DF 2E 3F 53 FE 2F B2 40
04 A5 20 01 10 01 D2 B3 30 09 10 28 F2 D0 10 00
3C 09 C2 43 23 09 D2 93 10 24 03 20 B0 13 10 2D
02 3C F2 D2 20 09 D2 C3 30 09 10 01 4E 93 02 34
80 00 30 2B 3E B0 40 00 0B 28 D2 43 11 24 F2 D0
10 00 3C 09 F2 C0 40 00 3E 09 82 43 10 09 10 01
3E B0 20 00 07 28 B0 13 C4 2D F2 F0 9F 00 3E 09
C2 43 11 24 10 01 5B 15 0A 4C 0B 4D 06 4E 07 4F
27 3C 82 4A D6 24 82 4B D8 24 08 4A 09 4B 08 56
09 63 82 48 DA 24 82 49 DC 24 08 43 09 43 3D 40
56 24 1D 52 DE 24 09 93 29 20 08 96 27 2C FD 47
00 00 92 53 DE 24 1A 53 0B 63 18 53 09 63 1D 53
7A B0 7F 00 F0 23 B0 13 44 27 4C 93 17 20 06 88
4C 43 B0 13 48 2F 11 20 1F 42 D6 24 1F D2 D8 24
0F 93 CF 27 82 9A DA 24 03 20 82 9B DC 24 CD 27
B0 13 44 27 4C 93 02 20 EB 3F 6C 42 56 17 10 01
C2 43 12 24 C2 43 11 24 C2 43 00 24 C2 43 01 24
C2 43 3C 09 F2 43 02 24 F2 43 04 24 C2 43 10 24
7E 40 80 00 C2 4E 21 09 C2 4E 23 09 F2 40 8C 00
20 09 F2 40 8C 00 22 09 F2 40 03 00 2F 09 F2 40
03 00 2E 09 C2 4E C8 23 F2 40 10 00 C9 23 C2 4E
CA 23 C2 4E CE 23 F2 40 40 00 CF 23 C2 4E 88 23
C2 43 89 23 C2 43 8A 23 F2 40 40 00 8F 23 F2 40
40 00 3C 09 C2 43 3E 09 C2 CE 3E 09 10 01 3B 15
0A 4C 0B 4D 08 4E B0 13 44 27 B2 43 54 01 0C 4A
0D 4B 0C 58 0D 63 0B 9D 03 28 11 20 0A 9C 0F 2C
B0 13 48 2F 24 20 1B 15 0F 16 6E 4F C2 4E 52 01
1A 53 0B 63 0B 9D F4 2B 02 20 0A 9C F1 2B 1E 42
54 01 1F 42 E6 24 FF 40 3A 00 00 00 1F 42 E6 24
CF 4E 01 00 8E 10 1F 42 E6 24 CF 4E 02 00 F2 40
03 00 16 24 B0 13 32 2F FD 27 38 17 10 01 6C 42
B0 13 04 2F FA 3F 03 43 5B 15 0A 4C 0B 4D 08 4C
09 4D 08 5E 09 63 47 43 04 3C B0 13 04 2F 0A 56
0B 63 0B 99 03 28 29 20 0A 98 27 2C 47 93 25 20
0E 48 0F 49 0E 8A 0F 7B 03 20 3E 90 3E 00 03 28
36 40 3D 00 02 3C 06 48 06 8A 1F 42 E6 24 1F 53
0E 46 0C 4A 0D 4B B0 13 6E 2D 47 4C 4C 93 DD 23
1F 42 E6 24 FF 40 3A 00 00 00 4E 46 5E 53 C2 4E
16 24 B0 13 32 2F D3 23 FC 3F 56 17 10 01 B2 40
A5 A5 E0 24 B2 40 00 A5 E2 24 82 43 DA 24 82 43
DC 24 82 43 D6 24 82 43 D8 24 82 43 DE 24 32 C2
03 43 B2 40 02 1C E4 24 B2 40 17 24 E6 24 B2 40
28 96 00 09 82 43 02 09 82 43 60 01 B2 40 F3 10
64 01 B2 40 40 00 62 01 B2 40 44 02 68 01 B2 B2
08 09 06 28 B0 13 C4 2D B0 13 30 2B A2 D3 02 09
B0 13 B4 2E 5C B3 FC 2B B0 13 76 28 F9 3F 03 43
5E 42 02 24 7E 93 28 24 7E 90 09 00 03 28 7F 42
7E 82 09 3C 7E 92 02 2C 4F 4E 07 3C 7F 42 D2 93
0E 24 03 20 4E 43 5D 43 02 3C 7E 43 4D 43 C2 4D
10 24 C2 4E 02 24 4F 93 0C 24 3E 40 78 23 4D 4F
1C 42 06 24 EE 4C 00 00 92 53 06 24 1E 53 7D 53
F7 23 C2 4F 21 09 10 01 C2 43 10 24 10 01 3B 15
0A 4C 0B 4D 09 4E 08 4F B0 13 44 27 0E 4A 0F 4B
0E 59 0F 63 3E 53 3F 63 0F 9B 16 28 02 20 0E 9A
13 28 B0 13 48 2F 13 20 1F 15 0D 16 69 4D 0C 4E
0C 8A 0D 48 0D 5C CD 49 00 00 3E 53 3F 63 0F 9B
03 28 EF 23 0E 9A ED 2F 4C 43 38 17 10 01 6C 42
FC 3F 03 43 21 83 81 43 00 00 B2 40 28 96 00 09
92 42 14 24 12 09 B2 40 00 03 10 09 82 43 14 09
3F 40 4C 01 3F 53 FE 2F 2F 41 0E 4F 1E 53 81 4E
00 00 3F 90 E9 03 05 2C 82 93 14 09 EF 23 92 D3
02 09 21 53 10 01 0A 12 4A 4F 6F 42 B0 13 48 2F
01 20 4F 43 4F 93 0B 20 B2 90 05 00 E8 24 07 28
0F 4E 1E 42 E8 24 2E 82 B0 13 A6 2A 4F 4C 4A 93
03 20 4C 4F B0 13 04 2F 92 42 E2 24 40 01 B0 13
F4 29 3A 41 10 01 F2 D0 10 00 3C 09 F2 40 80 00
23 09 03 3C F2 F0 FA 00 3E 09 C2 43 10 24 82 43
EA 24 B0 13 FE 25 34 40 80 00 82 C4 20 09 82 C4
22 09 E2 C2 3E 09 82 D4 20 09 82 D4 22 09 D2 B3
3E 09 E8 2F 10 01 7E 40 3F 00 C2 93 CA 23 0F 34
C2 4E 80 1C 3F 40 81 1C 0D 4C 0D 5E FF 4C 00 00
1F 53 0C 9D FB 23 F2 40 40 00 CA 23 01 3C 4E 43
4C 4E 10 01 C2 43 8A 23 B0 13 02 2A D2 93 12 24
FB 23 C2 93 11 24 F8 23 C2 93 8A 23 F5 37 F2 B0
7F 00 8A 23 F1 27 5F 42 01 1C 82 4F E8 24 5C 43
10 01 82 4C 06 24 1E 42 86 23 5F 42 02 24 0F 9E
04 28 C2 4E 02 24 4E 43 01 3C 5E 43 C2 4E 0E 24
80 00 10 2D 1F 42 E6 24 FF 40 3B 00 00 00 1F 42
E6 24 CF 4C 01 00 E2 43 16 24 B0 13 32 2F FD 27
10 01 5F 4E 04 00 5E 4E 05 00 8E 10 0E DF 0C 4A
10 01 3C 40 16 24 B0 13 86 2E 4C 93 10 01 C2 43
23 09 E2 43 02 24 10 01 B2 90 A5 A5 E0 24 10 01
1B 15 10 01 FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF
FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF FF ";

        public const UInt16 rambslstart = 9476;

        /// <summary>
        /// Constructor. Provided a HidDevice: delegates to the base class constructor
        /// </summary>
        public TIBSLInterface(HidDevice dev)
            : base(dev)
        {

        }

        /// <summary>
        /// Send a command (in 'data') to the pack. Prepends the length before sending.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>True if the command was succesffully sent, false otherwise</returns>
        public override bool Send(Byte[] data)
        {
            // Example: {0x10, 0x20} goes out as {0x02, 0x10, 0x20}. The count is cast to a byte,
            // so the prefix is correct only for payloads of up to 255 bytes.
            return base.Send(new Byte[] { (Byte)data.Length }.Concat(data).ToArray());
        }

        /// <summary>
        /// Receives up to 62 bytes from the pack, returned as a byte array. Removes the length at the front of the recieved data
        /// </summary>
        /// <returns>Null if no packet receieved. Otherwise, 0 to 61 bytes with the length removed.</returns>
        public override byte[] Receive()
        {
            // A null from the base class, meaning no packet arrived, is passed through as null.
            byte[] rec = base.Receive();
            if (rec != null)
            {
                // The first byte gives the payload length; e.g. {0x03, 0xAA, 0xBB, 0xCC, ...}
                // yields {0xAA, 0xBB, 0xCC}, and a leading 0 yields an empty array.
                // ConstrainedCopy throws if the packet is shorter than that byte plus one.
                byte[] output = new byte[rec[0]];
                Array.ConstrainedCopy(rec, 1, output, 0, output.Length);
                return output;
            }
            else return null;
        }

        /// <summary>
        /// Sends the RX password
        /// </summary>
        /// <param name="password">32 Bytes in an array</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool RXPassword(Byte[] password)
        {
            if (password.Length != 32)
                throw new ArgumentException("password must be 32 bytes");
            // Frame of 33 bytes: the request byte followed by the password.
            Byte[] send = new Byte[] { (Byte)TIBSLRequest.RXPassword }.Concat(password).ToArray();
            Byte[] rec = SendReceive(send);
            // Success requires a Message response whose second byte is Success; a null or empty
            // reply, or any other response or message, gives false.
            if (rec != null && rec.Length > 0)
            {
                TIBSLResponse resp = (TIBSLResponse)rec[0];
                if (resp == TIBSLResponse.Message)
                {
                    TIBSLMessage mess = (TIBSLMessage)rec[1];
                    if (mess == TIBSLMessage.Success)
                        return true;
                }
            }
            return false;

        }

        /// <summary>
        /// RXs a segment of data starting at a specific address
        /// </summary>
        public bool RXDataBlockFast(DataBlock block)
        {
            // The address advances together with the data offset, so each chunk lands where the
            // previous one ended.
            UInt32 address = block.Address;
            int bytesWritten = 0;

            // Empty data skips the loop and returns true without sending anything.
            while (bytesWritten < block.Data.Length)
            {
                // Request byte, then the address low, middle and high bytes; bits above the 24th
                // are dropped.
                Byte[] head = new Byte[] { (Byte)TIBSLRequest.RXDataBlockFast, (Byte)(address & 0xFF), (Byte)((address >> 8) & 0xFF), (Byte)((address >> 16) & 0xFF) };
                // Example: 130 bytes at 0x1000 go out as chunks of 58, 58 and 14 bytes at 0x1000,
                // 0x103A and 0x1074.
                Byte[] toSend = block.Data.Skip(bytesWritten).Take(BSL_BUFFER_SIZE-4).ToArray();
                // No reply is read per chunk; a failed send returns false with the earlier chunks
                // already sent.
                if (!Send(head.Concat(toSend).ToArray()))
                    return false;
                bytesWritten += toSend.Length;

                address += (UInt32)toSend.Length;
            }
            return true;

        }

        /// <summary>
        /// Loads PC with the given address
        /// </summary>
        /// <param name="address"></param>
        /// <returns>True if succesful, false otherwise</returns>
        public bool LoadPC(UInt32 address)
        {
            // Same little-endian 24-bit address layout as the write command: 0x012345 is sent as
            // 45 23 01. Only the send result is reported, and no reply is read.
            Byte[] send = new Byte[] { (Byte)TIBSLRequest.LoadPC, (Byte)(address & 0xFF), (Byte)((address >> 8) & 0xFF), (Byte)((address >> 16) & 0xFF) };
            return Send(send);
        }

        /// <summary>
        /// Command to get BSL Firmware Version
        /// </summary>
        /// <returns>4 bytes: The first 2 status bytes, 3rd byte: BSl FW revision, and 4th byte Hardware revision</returns>
        public Byte[] TXBSLVersion()
        {
            // Returns the SendReceive result unchecked, including null when nothing is received.
            Byte[] send = new Byte[] { (Byte)TIBSLRequest.TXBSLVersion };
            return SendReceive(send);
        }

        /// <summary>
        /// Transmits a block of data from a given address and byte length. The data is read in chunks of up to 61 bytes.
        /// </summary>
        /// <param name="address">Start address for data</param>
        /// <param name="length">Length of data to send in bytes.</param>
        /// <returns>The data read (without the status response bytes), or null if a block was not answered with data</returns>
        public Byte[] TXDataBlock(UInt32 address, short length)
        {
            // Accumulates the reply payloads; a length of zero or less sends no request and
            // returns an empty array.
            List<Byte> data = new List<Byte>();
            while (data.Count < length)
            {
                // Each request asks for at most 61 bytes: a length of 130 is read as 61, 61 and 8.
                short thisblock = (short)((length - data.Count) < 61 ? (length - data.Count) : 61);
                // Six-byte frame: the request byte, the 24-bit address low to high, then the chunk
                // length as two bytes, low byte first.
                Byte[] send = new Byte[] { (Byte)TIBSLRequest.TXDataBlock, (Byte)(address & 0xFF), (Byte)((address >> 8) & 0xFF), (Byte)((address >> 16) & 0xFF), (Byte)(thisblock & 0xFF), (Byte)((thisblock >> 8) & 0xFF) };
                Byte[] rec = SendReceive(send);
                // A missing reply, a reply shorter than 2 bytes or one that is not
                // DataTransmission aborts the whole read with null, discarding bytes already
                // collected.
                if (rec == null || rec.Length < 2 || (TIBSLResponse)rec[0] != TIBSLResponse.DataTransmission)
                    return null;
                // Every byte after the response byte is appended, and the loop condition counts
                // these appended bytes rather than the requested sizes.
                data.AddRange(rec.Skip(1).ToArray());
                // The address moves on by the requested chunk size.
                address += (UInt32)thisblock;
            }
            return data.ToArray();
        }

        /// <summary>
        /// Sends the mass erase command
        /// </summary>
        public void MassErase()
        {
            Byte[] send = new Byte[] { (Byte)TIBSLRequest.MassErase };
            // The reply is read and discarded, so callers get no indication of whether the erase
            // succeeded.
            SendReceive(send);
        }

        public static void print(byte[] data)
        {
            // Writes bytes as space-separated hex, e.g. {0x0A, 0xFF} prints "0A FF".
            Console.WriteLine( BitConverter.ToString(data).Replace('-',' ').ToUpper());
        }
    }
}

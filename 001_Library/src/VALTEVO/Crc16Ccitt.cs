/*
 * Computes a 16-bit CRC with the CCITT polynomial 0x1021, using a 256-entry lookup table built in
 * the constructor. Call Init to set the register to 0xFFFF, feed data through one or more
 * ComputeChecksum calls, then read getCRC. Without Init the register starts at 0.
 */
using System;

using VALTEVO.UpdateAgent;

namespace VALTEVO {
    public class Crc16Ccitt {
        UInt16[] table = new UInt16[256];
        const UInt16 poly = 0x1021;
        UInt16 crc;

        public Crc16Ccitt() {
            for (int i = 0; i < table.Length; ++i) {
                UInt16 temp = 0, a = (UInt16)(i << 8);
                for (int j = 0; j < 8; ++j) {
                    if (((temp ^ a) & 0x8000) != 0)
                        temp = (UInt16)((temp << 1) ^ poly);
                    else
                        temp <<= 1;
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public void ComputeChecksum(byte[] bytes) {
            for (int i = 0; i < bytes.Length; ++i) {
                crc = (UInt16)((crc << 8) ^ (table[(crc >> 8) ^ (0xff & bytes[i])])); 
            }
        }

        public UInt16 getCRC() {
            return crc;
        }

        public void Init() {
            crc = 0xFFFF;
        }
    }
}

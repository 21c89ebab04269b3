/*
 * Byte command codes in the range 0x10 to 0x1B. No member uses 0x14, and RXDataBlockFast is
 * declared second but takes the highest value, 0x1B, so declaration order does not follow numeric
 * order.
 */
namespace VALTEVO.TIBSL
{
    public enum TIBSLRequest : byte
    {
         RXDataBlock                   = 0x10
        ,RXDataBlockFast               = 0x1B
        ,RXPassword                    = 0x11
        ,EraseSegment                  = 0x12
        ,UnlockAndLockInfo             = 0x13
        ,MassErase                     = 0x15
        ,CRCCheck                      = 0x16
        ,LoadPC                        = 0x17
        ,TXDataBlock                   = 0x18
        ,TXBSLVersion                  = 0x19
        ,TXBufferSize                  = 0x1A
    }
}

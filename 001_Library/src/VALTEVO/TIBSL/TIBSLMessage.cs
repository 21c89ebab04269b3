/*
 * Byte status codes from 0x00 to 0x08, where zero is success and each nonzero value names a
 * separate failure cause.
 */
namespace VALTEVO.TIBSL
{
    public enum TIBSLMessage : byte
    {
        Success = 0x00
        ,FlashWriteCheckFailed = 0x01
        ,FlashFailBitSet = 0x02
        ,VoltageChangeDuringProgram = 0x03
        ,BSLLocked = 0x04
        ,BSLPasswordError = 0x05
        ,ByteWriteForbidden = 0x06
        ,UnknownCommand = 0x07
        ,PacketLengthExceedsBufferSize = 0x08
    }
}

/*
 * Two byte codes, 0x3A and 0x3B, that tell a data transmission apart from a message reply.
 */
namespace VALTEVO.TIBSL
{
    public enum TIBSLResponse : byte
    {
         DataTransmission  = 0x3A
        ,Message           = 0x3B
    }
}

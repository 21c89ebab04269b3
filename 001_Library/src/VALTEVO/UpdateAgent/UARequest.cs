/*
 * Byte request codes from 0x00 to 0x0B; UpdateAgent sends each of them inside a UAPacket, and
 * SETADDR or SETADDR_DEVINFO must precede READ and WRITE.
 */
namespace VALTEVO.UpdateAgent
{
    public enum UARequest : byte
    {
        REQ_PASSWORD_CHALLENGE  = 0x00
        ,REQ_PASSWORD_RESPONSE  = 0x01
        ,REQ_WIPE_FIRMWARE      = 0x02
        ,REQ_WIPE_DEVINFO       = 0x03
        ,REQ_SETADDR            = 0x04
        ,REQ_SETADDR_DEVINFO    = 0x05
        ,REQ_READ               = 0x06
        ,REQ_WRITE              = 0x07
        ,REQ_VALIDATEFW         = 0x08
        ,REQ_RESTART            = 0x09
        ,REQ_JUMPTOBSL          = 0x0A
        ,REQ_KILL_RESET_VECTOR  = 0x0B
    }
}

/*
 * Byte error codes from 0x00 to 0x08 for update-agent failures: invalid command, password, wrong
 * firmware product or CRC, header CRC, data length, write address and response timeout.
 */
namespace VALTEVO.UpdateAgent
{
    public enum UAErrorEnum : byte
    {
        ERROR_INVALID_CMD                   = 0x00
        , ERROR_INVALID_PASSWORD            = 0x01
        , ERROR_NEEDS_PASSWORD              = 0x02
        , ERROR_FW_WRONG_PRODUCT            = 0x03
        , ERROR_FW_WRONG_CRC                = 0x04
        , ERROR_FWHEADER_WRONG_CRC          = 0x05
        , ERROR_INVALID_DATALEN             = 0x06
        , ERROR_WRITE_TO_INVALID_ADDR       = 0x07
        , ERROR_RESPONSE_TIMEOUT            = 0x08
    }
}

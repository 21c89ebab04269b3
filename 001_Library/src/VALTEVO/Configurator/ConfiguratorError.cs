/*
 * Two byte-backed enums give numeric codes for configurator operations. ConfiguratorError numbers
 * five errors from 0 to 4. ConfiguratorRequestResponse puts command codes and error codes in one
 * value space, so its errors sit seven higher than the same names in ConfiguratorError; for
 * example, INVALID_CMD is 0 in one and 7 in the other.
 */
namespace VALTEVO.Configurator
{
    public enum ConfiguratorError : byte
    {
         CMD_CFG_ERROR_INVALID_CMD            = 0
        ,CMD_CFG_ERROR_INVALID_INDEX          = 1
        ,CMD_CFG_ERROR_INVALID_SIZE           = 2
        ,CMD_CFG_ERROR_INVALID_PASSWORD       = 3
        ,CMD_CFG_ERROR_MANUFACTURER_PROTECTED = 4
    }

    public enum ConfiguratorRequestResponse : byte
    {
         CMD_CFG_COUNT                    = 0
        ,CMD_CFG_READ                     = 1
        ,CMD_CFG_WRITE                    = 2
        ,CMD_CFG_STORE                    = 3
        ,CMD_CFG_LOAD                     = 4
        ,CMD_CFG_PASSWORD                 = 5
        ,CMD_ENTER_BSL                    = 6
        ,CMD_CFG_ERROR_INVALID_CMD        = 7
        ,CMD_CFG_ERROR_INVALID_INDEX      = 8
        ,CMD_CFG_ERROR_INVALID_SIZE       = 9
        ,CMD_CFG_ERROR_INVALID_PASSWORD   = 10
        ,CMD_CFG_ERROR_MANUFACTURER_PROTECTED = 11
        ,CMD_CFG_ERROR_FLASH_WRITTEN      = 12
        ,CMD_DATA_READ                    = 40
        ,CMD_KILL_RESET_VECTOR            = 0xEE
        ,CMD_RESET                        = 0xFF
    }
}

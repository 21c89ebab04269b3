/*
 * Byte status in which zero means success and one means error.
 */
namespace VALTEVO.Configurator
{
    public enum ConfiguratorResponse : byte
    {
         RSP_SUCCESS                  = 0
        ,RSP_ERROR                    = 1
    }
}

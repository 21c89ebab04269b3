/*
 * Three device modes, numbered 0 to 2, with Normal as zero.
 */
namespace VALTEVO
{
    public enum DeviceMode
    {
        Normal = 0,
        UpdateAgent = 1,
        BSL = 2
    }
}

/*
 * Reply status byte; UpdateAgent treats only RS_SUCCESS as success.
 */
namespace VALTEVO.UpdateAgent
{
    public enum UAResponse : byte
    {
        RS_SUCCESS = 0,
        RS_ERROR = 1,
    }
}

/*
 * Lists device states as an enum numbered from zero in declared order, from Hold = 0 up to
 * NwkOrphan = 10, with InvalidState fixed at 255.
 */
namespace OtaServer
{
    public class ZDApp
    {
        public enum DeviceState
        {
            Hold = 0,
            Init,
            NwkDisc,
            NwkJoining,
            NwkRejoin,
            EndDeviceUnauth,
            EndDevice,
            Router,
            CoordStarting,
            ZbCoord,
            NwkOrphan,

            InvalidState = 255
        }
    }
}

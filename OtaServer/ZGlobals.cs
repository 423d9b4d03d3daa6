/*
 * Gives the three device type codes as byte constants: coordinator 0, router 1 and end device 2.
 */
namespace OtaServer
{
    public class ZGlobals
    {
        // ---------------------------------------------------------------------

        public const byte ZG_DEVICETYPE_COORDINATOR = 0x00;
        public const byte ZG_DEVICETYPE_ROUTER = 0x01;
        public const byte ZG_DEVICETYPE_ENDDEVICE = 0x02;
    }
}

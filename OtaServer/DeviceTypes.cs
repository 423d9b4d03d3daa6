namespace TI
{
    /// <summary>
    /// Device roles named as the stack names them, typed as the server's own device type so they
    /// compare directly with SharedAppObjs.GetDeviceType().
    /// </summary>
    public class DeviceTypes
    {
        public const OtaServer.SharedAppObjs.DeviceType DEVICE_COORD = OtaServer.SharedAppObjs.DeviceType.Coordinator;
    }
}

using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Routes;
using CommonClasses.TerminalsData;

namespace AltaBex.DeviceParams.Models
{
    internal class DeviceParamsDTO
    {
    }
}

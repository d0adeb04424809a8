using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Devices.Transport.ConnectProperties.POS.NetworkProperties;
using CommonClasses.Devices.Transport.ConnectProperties.POS.NetworkProperties.Commands;
using CommonClasses.Enums;
using CommonClasses.IDevices.POSTerminal.ICOSPOS;
using CommonClasses.POSTerminals;
using CommonClasses.Routes;
using CommonClasses.TerminalsData;

namespace AltaBex.DeviceParams.Models
{
    internal class DeviceParamsDTO
    {
    }
}

/*
 * Describes a device found by network search: the fields inherited from DeviceInfoBase plus the
 * TCP port it answered on.
 */
using CommonClasses.Devices.Search.Core;
using CommonClasses.Drivers;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.Devices.Search.Network
{
    /// <summary>
    /// Описывает сетевое устройство
    /// </summary>
    public class NetworkDeviceInfo : DeviceInfoBase
    {
        public int Port { get; set; }
    }
}

/*
 * Pairs a device model value with a free-text description.
 */
using CommonClasses.Devices;

namespace CommonClasses.TerminalModels
{
    public class Device
    {
        public DeviceModel Value { get; set; }

        public string Description { get; set; }
    }
}

/*
 * Decides whether an updated POS device description differs in a way that matters: a changed
 * protocol, a switch to another connection type, or a changed port, baud rate, host or merchant
 * id. HasImportantChanges checks the concrete properties type of the current DTO and passes both
 * sides to the matching private HasChanges overload.
 */
using CommonClasses.Devices.Transport.ConnectProperties.POS;

namespace CommonClasses.ClassesExtension
{
    public static class POSDeviceDTOExtensions
    {
        public static bool HasImportantChanges(this DeviceDTO deviceDTO, DeviceDTO value)
        {
            // A missing replacement counts as no change.
            if (value == null)
                return false;

            if (!deviceDTO.protocol.Equals(value.protocol))
                return true;

            if (deviceDTO.properties is RS232ConnectPropertiesPOS RS232connectPropertiesPOS)
            {
                // Replacing RS232 properties with any other type counts as a change before any
                // fields are compared.
                return value.properties is not RS232ConnectPropertiesPOS RS232cp || HasChanges(RS232connectPropertiesPOS, RS232cp);
            }

            if (deviceDTO.properties is LinuxRS232ConnectPropertiesPOS linuxRS232ConnectPropertiesPOS)
            {
                return value.properties is not LinuxRS232ConnectPropertiesPOS linuxRS232cp ||
                    HasChanges(linuxRS232ConnectPropertiesPOS, linuxRS232cp);
            }
            if (deviceDTO.properties is TCPConnectPropertiesPOS TCPConnectPropertiesPOS)
            {
                return value.properties is not TCPConnectPropertiesPOS tcpcp ||
                    HasChanges(TCPConnectPropertiesPOS, tcpcp);
            }

            // Once the protocol matches, property types not listed above never report a change.
            return false;
        }

        private static bool HasChanges(this RS232ConnectPropertiesPOS properties, RS232ConnectPropertiesPOS value)
        {
            // True when port, baud rate or merchant id differ; for example, the same port and baud
            // rate with a new merchant id gives true.
            if (properties.Port.Equals(value.Port))
                if (properties.Baudrate.Equals(value.Baudrate))
                    return !properties.MerchantId.Equals(value.MerchantId);
            return true;
        }
        private static bool HasChanges(this LinuxRS232ConnectPropertiesPOS properties, LinuxRS232ConnectPropertiesPOS value)
        {
            if (properties.Port.Equals(value.Port))
                if (properties.Baudrate.Equals(value.Baudrate))
                    return !properties.MerchantId.Equals(value.MerchantId);
            return true;
        }
        private static bool HasChanges(this TCPConnectPropertiesPOS properties, TCPConnectPropertiesPOS value)
        {
            // Same rule for TCP, with host in place of baud rate.
            if (properties.Host.Equals(value.Host))
                if (properties.Port.Equals(value.Port))
                    return !properties.MerchantId.Equals(value.MerchantId);
            return true;
        }
    }
}

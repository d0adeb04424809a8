/*
 * Lists Windows Plug and Play devices through WMI and reports a driver status for each one that is
 * a known terminal or shows a COM port in its name. Vendor and product ids come from the first
 * hardware id and are matched against the terminals list, which also supplies descriptions and the
 * expected device name. The status starts from the device's Config Manager error code and is then
 * adjusted by whether a port is present and whether the name matches.
 */
using CommonClasses.TerminalsData;
using System;
using System.Management;
using System.Collections.Generic;

namespace CommonClasses.Drivers.POSDevice
{
    public class VerifyDriverWindows
    {
        /// <returns>"COM3" or null if not found</returns>
        private static string GetComPort(string name)
        {
            //Prolific USB-to-Serial Comm Port (COM3)
            int s = name.IndexOf("(COM") + 1;
            // s points just past the opening bracket, at the C, so a name ending in "(COM3)"
            // yields COM3. Without "(COM", IndexOf gives -1, s becomes 0 and null is returned.
            int e = name.IndexOf(")", s);
            if(s > 0 && e > 0)
            {
                return name.Substring(s, e - s);
            }
            return null;
        }

        /// <summary>
        /// Accepts any letter case and surrounding spaces: " com7 " gives 7, while "COMX" or an
        /// empty name gives null.
        /// </summary>
        private static uint? GetComPortNumber(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                return null;
            }

            portName = portName.ToUpper().Trim();
            uint portNumber;
            if(portName.StartsWith("COM") && uint.TryParse(portName.Substring(3), out portNumber))
            {
                return portNumber;
            }

            return null;
        }

        /// <summary>
        /// A missing code arrives as -1 and, like any unlisted code, maps to Unknown; only 0 means
        /// Installed.
        /// </summary>
        private static Statuses MapErrorCodeToStatus(int errorCode)
        {
            switch (errorCode)
            {
                case 0: return Statuses.Installed;
                case 28: 
                case 32: return Statuses.NotInstalled;
                case 10:
                case 37: 
                case 43: return Statuses.WrongDriver;
                case 18: 
                case 31:
                case 33: return Statuses.InstallFailed;
                case 19:
                case 22:
                    return Statuses.Disabled;
                default: return Statuses.Unknown;
            }
        }

        public static List<USBDeviceCheckResult> USBDevicesCheck(Terminals terminals)
        {
            List<USBDeviceCheckResult> result = new List<USBDeviceCheckResult>();

            // Reassigned for every device added below, so each result carries its own status.
            Statuses driverStatus = Statuses.Unknown;
            
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            using (var collection = searcher.Get())
            {
                // Each WMI object is disposed after its pass. Devices missing a name, a PNP id or
                // a hardware id are skipped.
                foreach (ManagementObject device in collection)
                using (device)
                {
                    var name = device.GetPropertyValue("Name") as string;
                    var pnpID = device["PNPDeviceID"] as string;
                    var hardwareIDs = device.GetPropertyValue("HardwareID");

                    if (!string.IsNullOrEmpty(name)
                        && !string.IsNullOrEmpty(pnpID)
                        && hardwareIDs != null)
                    {
                        var description = device.GetPropertyValue("Description");

                        string vendorId = string.Empty, deviceId = string.Empty;
                        // HardwareID is either a single string or an array, of which only the
                        // first entry is used. Without both ids the device is skipped.
                        if (hardwareIDs is string)
                        {
                            Terminals.GetVidPidFromHardwareId((string)hardwareIDs, out vendorId, out deviceId);
                        }
                        else if(hardwareIDs is string[])
                        {
                            var ids = (string[])hardwareIDs;
                            if(ids.Length > 0)
                                Terminals.GetVidPidFromHardwareId(ids[0], out vendorId, out deviceId);
                        }

                        if(!string.IsNullOrWhiteSpace(vendorId) && !string.IsNullOrWhiteSpace(deviceId))
                        {
                            bool isFoundUsb = terminals.isFoundTerminals(vendorId, deviceId, out string deviceName);
                            string port = GetComPort(name);

                            // Devices that are neither a known terminal nor on a COM port are not
                            // reported.
                            if (isFoundUsb || !string.IsNullOrWhiteSpace(port))
                            {
                                object code = device["ConfigManagerErrorCode"];
                                Statuses status = MapErrorCodeToStatus(code != null ? Convert.ToInt32(code) : -1);

                                // For a known terminal without a port, an Installed code becomes
                                // InstallFailed and other codes pass through. When there is a port
                                // but the name doesn't start with the expected device name,
                                // ignoring case, the result is WrongDriver; otherwise the code
                                // decides.
                                if (isFoundUsb)
                                {
                                    if (string.IsNullOrWhiteSpace(port))
                                    {
                                        driverStatus = status == Statuses.Installed ? Statuses.InstallFailed : status;
                                    }
                                    else if (!string.IsNullOrWhiteSpace(deviceName) && !name.StartsWith(deviceName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        driverStatus = Statuses.WrongDriver;
                                    }
                                    else
                                    {
                                        driverStatus = status;
                                    }

                                }
                                else if (string.IsNullOrWhiteSpace(port))
                                {
                                    driverStatus = Statuses.NotInstalled;
                                }
                                else
                                {
                                    // A COM port on a device that is not in the terminals list is
                                    // reported as WrongDriver.
                                    driverStatus = Statuses.WrongDriver;
                                }

                                // PortNumber is null when no port was found.
                                var usbDevice = new DeviceDataUSB()
                                {
                                    VendorId = vendorId,
                                    VendorDescription = terminals.getVendorDescription(vendorId),
                                    DeviceId = deviceId,
                                    DeviceDescription = terminals.getProductDescription(vendorId, deviceId),
                                    PnpDeviceId = pnpID,
                                    Port = port,
                                    PortNumber = GetComPortNumber(port),
                                    DevicePortName = name,
                                    DeviceName = deviceName
                                };

                                result.Add(new USBDeviceCheckResult() { DriverStatus = driverStatus, Device = usbDevice });
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}

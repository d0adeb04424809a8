/*
 * Reads COM-port entries from WMI's Win32_PnPEntity and turns them into DeviceDataUSB records. Two
 * forms are built: one keyed by parsed VID/PID strings with the port name, and one keyed by the
 * PnP DeviceID with name and description. Helpers pull the "COMn" port out of a display name and
 * the VID/PID pair out of a hardware ID string.
 */
using CommonClasses.TerminalsData;
using System;
using System.Collections.Generic;
using System.Management;

namespace CommonClasses.Devices.Search
{
    internal static class USBDevices
    {
        /// <summary>
        /// Example: "Prolific Port (COM7)" returns "COM7". A name without "(COM", or without a
        /// closing ")" after it, returns null. A null name throws, which callers catch.
        /// </summary>
        private static string GetComPortFromName(string name)
        {
            int start = name.IndexOf("(COM") + 1;
            int end = name.IndexOf(")", start);

            if (start > 0 && end > 0)
            {
                return name.Substring(start, end - start);
            }

            return null;
        }

        /// <summary>
        /// Example: "USB\VID_1A2B&amp;PID_3C4D&amp;REV_0100" gives vid "VID_1A2B" and pid
        /// "PID_3C4D", keeping the prefixes. True means only that "VID" occurs, so either output
        /// may still be empty.
        /// </summary>
        public static bool GetVidPidFromHardwareId(string hardwareId, out string vid, out string pid)
        {
            bool found = false;
            vid = string.Empty;
            pid = string.Empty;

            if (!string.IsNullOrWhiteSpace(hardwareId))
            {
                int index = hardwareId.IndexOf("VID");

                if (index != -1)
                {
                    // The split starts at "VID" so that text before it, such as the bus prefix, is
                    // never treated as a segment.
                    string[] data = hardwareId.Substring(index).Split('&');

                    foreach (string s in data)
                    {
                        if (s.StartsWith("VID_"))
                        {
                            vid = s;
                        }
                        else if (s.StartsWith("PID_"))
                        {
                            pid = s;
                        }
                    }

                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Получает список устройств с очищенным именем
        /// </summary>
        public static List<DeviceDataUSB> GetCOMUSBDevices()
        {
            // Every COM entry with a HardwareID is listed, whether or not VID/PID parsing
            // succeeded, so empty identifiers are possible.
            List<DeviceDataUSB> list = new List<DeviceDataUSB>();

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                using (var collection = searcher.Get())
                foreach (ManagementObject queryObj in collection)
                using (queryObj)
                {
                    object property = queryObj.GetPropertyValue("HardwareID");

                    if (property != null)
                    {
                        string vid = string.Empty;
                        string pid = string.Empty;
                        string name = queryObj.GetPropertyValue("Name") as string;
                        string description = queryObj.GetPropertyValue("Description") as string;

                        if (property is string hardwareId)
                        {
                            GetVidPidFromHardwareId(hardwareId, out vid, out pid);
                        }
                        else if (property is string[] hardwareIds)
                        {
                            if (hardwareIds.Length > 0)
                            {
                                GetVidPidFromHardwareId(hardwareIds[0], out vid, out pid);
                            }
                        }

                        {
                            string port = GetComPortFromName(name);

                            try
                            {
                                DeviceDataUSB deviceData = new DeviceDataUSB()
                                {
                                    VendorId = vid,
                                    DeviceId = pid,
                                    Port = port,
                                    DevicePortName = name,                                    
                                };

                                list.Add(deviceData);
                            }
                            catch (Exception e)
                            {
                                Serilog.Log.Fatal(e.Message ?? "");
                                // An exception while building one record stops the whole
                                // enumeration and returns the entries collected so far.
                                break;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Serilog.Log.Fatal(e.Message ?? "");
            }

            return list;
        }

        /// <summary>
        /// Source of the snapshots that USBDeviceTracker compares. Its DeviceId is the WMI DeviceID
        /// instance path, not the PID used elsewhere.
        /// </summary>
        public static List<DeviceDataUSB> GetUSBDevices()
        {
            List<DeviceDataUSB> list = new List<DeviceDataUSB>();

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher
                ("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (ManagementObject device in searcher.Get())
                    {
                        // Entries without a PNPDeviceID are left out of the snapshot.
                        var pnp = device["PNPDeviceID"];
                        if (pnp != null)
                        {
                            DeviceDataUSB usbDevice = new DeviceDataUSB()
                            {
                                DeviceName = device["Name"]?.ToString() ?? "Unknown",
                                DeviceId = device["DeviceID"]?.ToString() ?? "Unknown",
                                DeviceDescription = device["Description"]?.ToString() ?? "Unknown",
                            };
                            // The port is parsed from the display name; for "Unknown" it is null.
                            usbDevice.Port = GetComPortFromName(usbDevice.DeviceName);
                            list.Add(usbDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the partial or empty list is still returned, so a tracker baseline
                // may be incomplete.
                Console.WriteLine("Error retrieving initial USB devices: " + ex.Message);
            }

            return list;
        }

    }
}

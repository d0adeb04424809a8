/*
 * Finds serial (COM-port) devices through WMI and matches their hardware VID/PID pairs against a
 * Terminals catalogue. For the first match it builds a DeviceDataUSB record. When the port name
 * also carries the terminal's title, it writes the COM port number into the caller's connection
 * properties. The synchronous entry point runs the async search on the thread pool and blocks
 * until it finishes or the token source is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Drivers.POSDevice;
using CommonClasses.TerminalsData;

namespace CommonClasses.Devices.Search.POS
{
    internal static class SearchUSB
    {
        /// <summary>
        /// Поиск терминалов, подключенных по RS232 (поиск терминалов с COM-портом)
        /// </summary>
        public static List<DeviceDataUSB> SearchOnRS232(RS232ConnectPropertiesPOS connectProperties, Terminals terminals, CancellationTokenSource cancellationToken)
        {
            // Устанавливаем задачу
            Task<List<DeviceDataUSB>> task = Task.Run(async () =>
            {
                // Асинхронный вызов
                return await SearchOnRS232Async(connectProperties, terminals);
            });

            // If the token is cancelled first, Wait throws OperationCanceledException to the
            // caller while the background search keeps running.
            task.Wait(cancellationToken.Token);

            // Reached only after the task has completed, so Result does not block here.
            return task.Result;
        }


        /// <summary>
        /// Асинхронный поиск терминалов, подключенных по RS232 (поиск терминалов с COM-портом)
        /// </summary>
        static async Task<List<DeviceDataUSB>> SearchOnRS232Async(RS232ConnectPropertiesPOS connectProperties, Terminals terminals)
        {
            List<DeviceDataUSB> retValue = new List<DeviceDataUSB>();

            try
            {
                ConnectType type = ConnectType.rs232;

                string[] checkedAddresses = GetTerminalsTypeConnect(type);

                // Win32_PnPEntity names for serial devices end in "(COMn)", so this LIKE filter
                // keeps only entries that expose a COM port.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                using (var collection = searcher.Get())
                foreach (ManagementObject queryObj in collection)
                using (queryObj)
                {
                    string name = queryObj.GetPropertyValue("Name") as string;
                    string description = queryObj.GetPropertyValue("Description") as string;

                    // HardwareID may come back as one string or as a string array; only the first
                    // array element is used, and null entries are skipped.
                    object property = queryObj.GetPropertyValue("HardwareID");

                    if (property != null)
                    {
                        string vid = string.Empty;
                        string pid = string.Empty;

                        if (property is string hardwareId)
                        {
                            Terminals.GetVidPidFromHardwareId(hardwareId, out vid, out pid);
                        }
                        else if (property is string[] hardwareIds)
                        {
                            if (hardwareIds.Length > 0)
                            {
                                Terminals.GetVidPidFromHardwareId(hardwareIds[0], out vid, out pid);
                            }
                        }

                        // If no VID/PID was parsed, both stay empty, and the lookup result for
                        // empty identifiers decides whether the entry is kept.
                        if (terminals.isFoundTerminals(vid, pid, out string titleTerminal))
                        {
                            string port = GetComPortFromName(name);

                            try
                            {
                                DeviceDataUSB deviceData = new DeviceDataUSB()
                                {
                                    VendorId = vid,
                                    VendorDescription = terminals.getVendorDescription(vid),
                                    DeviceId = pid,
                                    DeviceDescription = terminals.getProductDescription(vid, pid),
                                    Port = port,
                                    DevicePortName = name,
                                    DeviceName = titleTerminal
                                };

                                // The port number is written into connectProperties only when the
                                // WMI name contains the catalogue title. Otherwise the device is
                                // still returned, but with DriverInstalled left unset.
                                if (!string.IsNullOrWhiteSpace(titleTerminal) && name.Contains(titleTerminal))
                                {
                                    // Example: a port of "com4" becomes "COM4", then "4", then 4.
                                    // A null or non-numeric port throws, and the catch below
                                    // handles it.
                                    connectProperties.Port = uint.Parse(port.ToUpper().Replace("COM", ""));
                                    deviceData.DriverInstalled = true;
                                }

                                retValue.Add(deviceData);
                                // The loop stops at the first catalogue match, so the list holds
                                // at most one device.
                                break;
                            }
                            catch (Exception e)
                            {
                                Serilog.Log.Fatal(e.Message ?? "");
                                // A failure while building the record also ends the search rather
                                // than moving on to the next COM device.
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

            return retValue;
        }


        /// <summary>
        /// Получает список адресов терминалов указанного типа. (В формате <Адрес>:<порт>)
        /// </summary>
        /// <returns>Возвращает пустой массив, если не найдено</returns>
        private static string[] GetTerminalsTypeConnect(ConnectType connectType)
        {
            return CommonClasses.SearchingTerminals.ServerContext.GetTerminalsTypeConnect(connectType);
        }

        private static string GetComPortFromName(string name)
        {
            // Example: "USB Serial Device (COM3)" gives start 19 and end 23, so the result is
            // "COM3". With no "(COM", start is 0 and null is returned.
            int start = name.IndexOf("(COM") + 1;
            int end = name.IndexOf(")", start);

            if (start > 0 && end > 0)
            {
                return name.Substring(start, end - start);
            }

            return null;
        }
    }
}

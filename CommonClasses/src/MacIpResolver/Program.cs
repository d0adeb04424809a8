/*
 * Loads the device list from config/config.json and keeps TCP-connected POS devices that have both
 * a host and a MAC. It refreshes the ARP table for those pairs once, then asks MACHelper for each
 * device whether its MAC still matches the configured IP. It prints whether the MAC was missing,
 * moved or matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonClasses;
using CommonClasses.Devices.Helpers;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using Newtonsoft.Json;

namespace MacIpResolver
{
    internal class Program
    {
        static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;// Чтобы корректно печатались кракозябры

            // Relative path, so it is resolved against the current working directory.
            string path = @"config/config.json";
            if (!File.Exists(path))
            {
                Console.WriteLine("Файл налаштувань не знайдено.");
                return;
            }

            Console.WriteLine("Завантаження списку терміналів...");

            using var sr = new StreamReader(path);
            try
            {
                var deviceDtos = JsonConvert.DeserializeObject<List<DeviceDTO>>(sr.ReadToEnd());
                // Distinct compares the tuples by Id, Host and Mac together, so only fully
                // identical entries collapse; one MAC listed under two ids is checked twice.
                var itemsMac = deviceDtos
                    .Where(d => d.properties is TCPConnectPropertiesPOS)
                    .Select(d =>
                    {
                        var prop = d.properties as TCPConnectPropertiesPOS;
                        return (Id: d.id, Host: prop?.Host, Mac: prop?.MAC);
                    })
                    .Where(x => !string.IsNullOrWhiteSpace(x.Host) && !string.IsNullOrWhiteSpace(x.Mac))
                    .Distinct()
                    .ToList();

                Console.WriteLine($"Ініціалізація ARP таблиці...");

                MACHelper macHelper = new MACHelper();
                // Runs once for all pairs before any per-device lookup below.
                macHelper.RefreshArpForDevices(itemsMac.Select(d => (d.Host, d.Mac)));

                Console.WriteLine($"Аналіз таблиці...");

                foreach (var deviceMac in itemsMac)
                {
                    var newIp = macHelper.VerifyOrFindNewIp(deviceMac.Host, deviceMac.Mac);

                    // Null means the MAC was not found; a different address means it moved; an
                    // equal one means it still matches.
                    if (newIp == null)
                        Console.WriteLine($"[{deviceMac.Id}] MAC {deviceMac.Mac} не знайдено у мережі");
                    else if (newIp != deviceMac.Host)
                        Console.WriteLine($"[{deviceMac.Id}] MAC {deviceMac.Mac} змінив IP: {deviceMac.Host} → {newIp}");
                    else
                        Console.WriteLine($"[{deviceMac.Id}] MAC {deviceMac.Mac} відповідає IP {deviceMac.Host}");
                }

                Console.WriteLine($"Перевірка завершена.");
            }
            catch (Exception e)
            {
                // Any exception from parsing or the lookups only prints its message and ends the
                // run.
                Console.WriteLine("Unhandled exception > " + e.Message);
            }
        }
    }
}

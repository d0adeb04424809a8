using AltaBex.DeviceParams.Services;
using CommonClasses;
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Drivers;
using CommonClasses.Routes;
using CommonClasses.TerminalsData;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace AltaBex.DeviceParams.Services
{
    internal class DeviceParamsDriverService
    {
        public async Task<bool> InstallDriverProtocolAsync(DeviceType deviceType, DeviceModel deviceModel, ProtocolType protocolType, Func<DeviceType, DeviceModel, Task<bool>> downloadAndInstall)
        {
            using (var drivers = new Drivers())
            {
                var driverName = drivers.GetDriverName(protocolType);
                if (string.IsNullOrWhiteSpace(driverName))
                {
                    return true;
                }

                var driver = drivers.CreateDriver(driverName);
                if (driver != null)
                {
                    return true;
                }

                if (!(await downloadAndInstall(deviceType, deviceModel)))
                {
                    return false;
                }

                driver = drivers.CreateDriver(driverName);

                return driver != null;
            }
        }

        public async Task<bool> DownloadAndInstallAsync(DeviceType deviceType, DeviceModel deviceModel)
        {
            string nameBank = string.Empty;
            switch (deviceType)
            {
                case DeviceType.oschadbank:
                    nameBank = "oschad_bank";
                    break;
                case DeviceType.privatbank:
                    nameBank = "privat_bank";
                    break;
                case DeviceType.none:
                    nameBank = "oschad_bank";
                    break;
                default:
                    break;
            }

            string model = deviceModel.ToString().ToLower();

            Routes route = new Routes
            {
                server = "api.vendor.example",
                service = "update-service",
            };
            route.CreateClient();

            var installPackage = RouteDrivers.GetInstallPackageOfProtocol(route, nameBank, model);
            if (string.IsNullOrWhiteSpace(installPackage))
            {
                return false;
            }

            return await StartProcessAsync(installPackage, false) == 0;
        }

        /// <summary>
        /// The installer is picked by vendor, product and this machine's OS, e.g. "win-x64".
        /// </summary>
        public async Task<bool> DownloadAndInstallDeviceDriverAsync(string idVendor, string idProduct)
        {
            return await POSTerminals.DownloadAndInstallDeviceDriver(idVendor, idProduct, $"win-{RuntimeInformation.OSArchitecture}");
        }

        public async Task<bool> InstallDriverTerminalAsync(DeviceDataUSB device)
        {
            return await DownloadAndInstallDeviceDriverAsync(device?.VendorId, device?.DeviceId);
        }

        public async Task<int> StartProcessAsync(string fileName, bool asAdmin = false)
        {
            return await AltaBex.DeviceParams.Helpers.InstallerHelper.InstallPackageAsync(fileName, asAdmin);
        }

        public async Task<string> DownloadProtocolDriverPackageAsync(DeviceType deviceType, DeviceModel deviceModel)
        {
            string nameBank = string.Empty;
            switch (deviceType)
            {
                case DeviceType.oschadbank:
                    nameBank = "oschad_bank";
                    break;
                case DeviceType.privatbank:
                    nameBank = "privat_bank";
                    break;
                case DeviceType.none:
                    nameBank = "oschad_bank";
                    break;
                default:
                    break;
            }

            string model = deviceModel.ToString().ToLower();

            var route = new Routes
            {
                server = "api.vendor.example",
                service = "update-service",
            };

            route.CreateClient();

            var installPackage = RouteDrivers.GetInstallPackageOfProtocol(route, nameBank, model);
            if (string.IsNullOrWhiteSpace(installPackage) || !File.Exists(installPackage))
            {
                return null;
            }

            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(installPackage));

            await Task.Run(() => File.Copy(installPackage, tempPath, true));

            return tempPath;
        }

        public async Task<int> InstallProtocolDriverPackageAsync(string localFilePath, bool asAdmin = false)
        {
            return await AltaBex.DeviceParams.Helpers.InstallerHelper.InstallPackageAsync(localFilePath, asAdmin);
        }
    }
}

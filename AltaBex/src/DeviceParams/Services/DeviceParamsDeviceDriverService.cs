using CommonClasses.Routes;
using System;
using System.IO;
using System.Threading.Tasks;

namespace AltaBex.DeviceParams.Services
{
    internal class DeviceParamsDeviceDriverService
    {
        public async Task<string> DownloadDeviceDriverPackageAsync(string vendorId, string productId)
        {
            Routes route = new Routes
            {
                server = "api.vendor.example",
                service = "update-service",
            };

            route.CreateClient();

            var installPackage = RouteDrivers.GetInstallPackageOfTerminal(route, vendorId, productId, "win-x64");
            if (string.IsNullOrWhiteSpace(installPackage) || !File.Exists(installPackage))
            {
                return null;
            }

            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(installPackage));

            await Task.Run(() => File.Copy(installPackage, tempPath, true));

            return tempPath;
        }

        public async Task<int> InstallDeviceDriverPackageAsync(string localFilePath, bool asAdmin = false)
        {
            return await AltaBex.DeviceParams.Helpers.InstallerHelper.InstallPackageAsync(localFilePath, asAdmin);
        }
    }
}

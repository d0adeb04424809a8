using System.IO;

namespace CommonClasses.Routes
{
    /// <summary>
    /// Driver packages of the update service, relative to the base address of Routes:
    /// drivers/vendor/{idVendor}/product/{idProduct}/os/{archOS}   installer of a USB terminal
    /// drivers/bank/{bank}/terminal_model/{model}                   installer of a bank protocol
    /// Each package is downloaded to a temporary folder and its local path returned (null when it fails).
    /// </summary>
    public static class RouteDrivers
    {
        private static string DownloadPath
        {
            get { return Path.Combine(Path.GetTempPath(), "drivers"); }
        }

        public static string GetInstallPackageOfTerminal(Routes route, string idVendor, string idProduct, string archOS)
        {
            return route.Download(Routes.RoutePath("drivers", "vendor", idVendor, "product", idProduct, "os", archOS), DownloadPath);
        }

        public static string GetInstallPackageOfProtocol(Routes route, string nameBank, string model)
        {
            return route.Download(Routes.RoutePath("drivers", "bank", nameBank, "terminal_model", model), DownloadPath);
        }
    }
}

/*
 * Looks up an installer for a USB terminal by vendor id, product id and OS architecture from the
 * update service, runs it, and reports success only when the process exit code is 0. If no package
 * is found, false is returned without running anything. Any exception is logged and also yields
 * false.
 */
using CommonClasses.Routes;
using CommonClasses.SwaggerSchemas.Devices.POS;
using CommonClasses.SystemOperations.Process;
using CommonClasses.TerminalsData;
using Serilog;
using System;
using System.Threading.Tasks;

namespace CommonClasses.Drivers
{
    public static class POSTerminals
    {
        public static async Task<bool> DownloadAndInstallDeviceDriver(string idVendor, string idProduct, string archOS)
        {
            // Starts as non-zero, so the method reports failure unless an installer actually ran
            // and exited with 0.
            int result_install_code = 1;

            var serviceRoute = new Routes.Routes
            {
                server = "api.update-host.example",
                service = "update-service"
            };

            serviceRoute.CreateClient();

            try
            {
                // The architecture is lowercased, and a null archOS is sent as an empty string.
                var file_install = RouteDrivers.GetInstallPackageOfTerminal(serviceRoute, idVendor, idProduct, archOS?.ToLower() ?? "");

                if (string.IsNullOrWhiteSpace(file_install))
                {
                    return false;
                }

                Log.Information($"Install driver {file_install}");

                ProcessRunner install_terminal = new ProcessRunner();
                // Reading .Result blocks this call until the StartProcess task finishes and yields
                // the exit code.
                result_install_code = install_terminal.StartProcess(file_install, "", true).Result;

                Log.Information($"Exit code => {result_install_code}");
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
                return false;
            }

            return (result_install_code == 0);
        }
    }
}

using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace AltaBex.DeviceParams.Helpers
{
    internal static class InstallerHelper
    {
        /// <summary>
        /// Асинхронно запускает установщик и ждёт его завершения.
        /// </summary>
        /// <param name="localFilePath">Полный путь к .exe или .msi</param>
        /// <param name="asAdmin">true — запустить с повышением прав (UseShellExecute и "runas")</param>
        /// <returns>Код выхода процесса или -1 при ошибке</returns>
        public static async Task<int> InstallPackageAsync(string localFilePath, bool asAdmin = false)
        {
            if (string.IsNullOrWhiteSpace(localFilePath) || !File.Exists(localFilePath))
            {
                return -1;
            }

            var tcs = new TaskCompletionSource<int>();

            var process = new Process();
            process.StartInfo.FileName = localFilePath;

            if (asAdmin)
            {
                process.StartInfo.Verb = "runas";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = false;
            }
            else
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
            }

            process.EnableRaisingEvents = true;
            process.Exited += (s, e) =>
            {
                tcs.TrySetResult(process.ExitCode);
                process.Dispose();
            };

            process.Start();

            return await tcs.Task;
        }
    }
}

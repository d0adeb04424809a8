using System.Diagnostics;
using System.Threading.Tasks;

namespace CommonClasses.SystemOperations.Process
{
    /// <summary>
    /// Runs a program (e.g. a driver installer) and waits for its exit code.
    /// </summary>
    public class ProcessRunner
    {
        /// <summary>
        /// Start fileName with arguments, elevated ("runas" through the shell) when asAdmin on Windows;
        /// the task gives the exit code, -1 when no process was started
        /// </summary>
        public Task<int> StartProcess(string fileName, string arguments, bool asAdmin)
        {
            return Task.Run(() =>
            {
                // "runas" is Windows only; elsewhere a downloaded file first needs its execute bit
                bool windows = System.Environment.OSVersion.Platform == System.PlatformID.Win32NT;
                using (var chmod = windows ? null : System.Diagnostics.Process.Start("chmod", $"u+x \"{fileName}\""))
                {
                    chmod?.WaitForExit();
                }

                var startInfo = new ProcessStartInfo(fileName, arguments ?? "")
                {
                    UseShellExecute = asAdmin && windows,
                    CreateNoWindow = !asAdmin
                };
                if (asAdmin && windows)
                {
                    startInfo.Verb = "runas";
                }

                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return -1;
                    }

                    process.WaitForExit();
                    return process.ExitCode;
                }
            });
        }
    }
}

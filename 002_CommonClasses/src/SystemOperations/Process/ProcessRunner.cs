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
        /// Start fileName with arguments, elevated ("runas" through the shell) when asAdmin;
        /// the task gives the exit code, -1 when no process was started
        /// </summary>
        public Task<int> StartProcess(string fileName, string arguments, bool asAdmin)
        {
            return Task.Run(() =>
            {
                var startInfo = new ProcessStartInfo(fileName, arguments ?? "")
                {
                    UseShellExecute = asAdmin,
                    CreateNoWindow = !asAdmin
                };
                if (asAdmin)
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

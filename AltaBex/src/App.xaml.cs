using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CommonClasses;
using CommonClasses.Consts;
using Serilog;

namespace AltaBex
{
    /// <summary>
    /// The start: settings from the command line, the texts of the languages folder, then the
    /// terminal settings window.
    /// </summary>
    public partial class App : Application
    {
        public const string UrlInstruction = "https://vendor.example/instruction";
        public const string UrlTelegramBot = "https://vendor.example/telegram-bot";

        public static AltaBex.Localization.Localization _loc;

        public static ProgramSettings programSettings;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // --langs names the languages folder; without it ProgramSettings takes
            // <app folder>/localization.
            programSettings = new ProgramSettings(e.Args);
            // --logs names the logs folder; the file, named after this assembly (SelriVia), rolls daily,
            // as the library's LoggerContext does.
            Log.Logger = Logs.loggerConfiguration(logsFile: Path.Combine((string)programSettings.ConstsEnv[TypeConst.pathLogs], typeof(App).Assembly.GetName().Name + "_.log"), daysFileCountLimit: 31, SentryPointLog: null).CreateLogger();
            _loc = new AltaBex.Localization.Localization((string)programSettings.ConstsEnv[TypeConst.pathLangs]);

            // The window sets DialogResult on save, which only a dialog may do; the application
            // ends when it closes.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            MainWindow = new DeviceParams.DeviceParams();
            MainWindow.ShowDialog();
            Shutdown();
        }

        public static void openWebPage(string url)
        {
            startProcess(url);
        }

        /// <summary>
        /// Hands the name to the shell, which picks the handler: the browser for a URL, the
        /// console for a .msc file. A failure is logged, not thrown into the caller's click.
        /// </summary>
        public static void startProcess(string fileName)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Error("startProcess > " + e.Message);
            }
        }
    }
}

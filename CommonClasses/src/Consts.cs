/*
 * Collects the program's runtime settings into one keyed store. ProgramSettings reads the running
 * assembly's name, version, build time and folder, the operating system family from GetTypeOS and
 * the OS architecture. It then walks the command-line arguments, where options can override paths
 * and flags. Only after the arguments are read does verifyPath fill each still-empty path key with
 * a subfolder of the program folder and log any folder the DirectoryExists extension reports as
 * missing. Everything lands in ConstsEnv, which callers read once construction has finished.
 */
using ControlStartUp;
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Serilog;
using CommonClasses.ClassesExtension;

namespace CommonClasses;

static class EnvironmentExtended
{
    /// <summary>
    /// Maps the runtime's PlatformID to typeOS. Any PlatformID value not listed here keeps
    /// typeOS.unknown. An exception is logged rather than thrown, so the caller still gets a value.
    /// </summary>
    public static typeOS GetTypeOS(this OperatingSystem operatingSystem)
    {
        typeOS result = typeOS.unknown;

        try
        {
            switch (operatingSystem.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                    result = typeOS.win;

                    break;
                case PlatformID.Unix:
                    // Modern runtimes report macOS as Unix too.
                    result = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? typeOS.mac : typeOS.linux;
                    break;
                case PlatformID.MacOSX:
                    result = typeOS.mac;

                    break;
            }
        }
        catch (Exception e)
        {
            Log.Fatal("GetTypeOS.Exception > " + e.Message);
        }

        return result;
    }
}

public class ProgramSettings
{
    /// <summary>
    /// Holds the result of construction, keyed by TypeConst with values stored as object. Readers
    /// must cast, as the Path.Combine calls below cast pathApp to string.
    /// </summary>
    public Consts.Const<Consts.TypeConst, object> ConstsEnv = new();

    public ProgramSettings()
    {
        // An empty argument list leaves every override unset, so only the program-folder defaults
        // from verifyPath apply.
        setConstants(Array.Empty<string>());
    }

    public ProgramSettings(string[] cmdParams)
    {
        setConstants(cmdParams);
    }

    private void setConstants(string[] cmdParams)
    {
        // The executing assembly is the one containing this class, so the name, version, build
        // time and folder all describe that assembly.
        Assembly assembly = Assembly.GetExecutingAssembly();
        string buildVersion = assembly.GetCustomAttribute<BuildVersionAttribute>()?.BuildVersion;

        try
        {
            var version = new Version(buildVersion);
            buildVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        }
        catch (ArgumentException e)
        {
            Log.Fatal("ArgumentException > " + e.Message);
        }
        catch (FormatException e)
        {
            Log.Fatal("FormatException > " + e.Message);
        }
        catch (OverflowException e)
        {
            Log.Fatal("OverflowException > " + e.Message);
        }
        catch (Exception e)
        {
            Log.Fatal("Exception > " + e.Message);
        }

        string? buildTime = assembly.GetCustomAttribute<BuildTimeAttribute>()?.BuildDateTime.ToString();

        // These keys are written before the arguments are parsed. pathApp in particular must be
        // set before the verifyPath calls, which build their defaults from it.
        ConstsEnv[Consts.TypeConst.appName] = assembly.GetName().Name;
        ConstsEnv[Consts.TypeConst.appVersion] = buildVersion;
        ConstsEnv[Consts.TypeConst.appBuild] = buildTime;
        ConstsEnv[Consts.TypeConst.pathApp] = Path.GetDirectoryName(assembly.Location);
        ConstsEnv[Consts.TypeConst.typeOS] = Environment.OSVersion.GetTypeOS();
        ConstsEnv[Consts.TypeConst.architecture] = RuntimeInformation.OSArchitecture;
        ConstsEnv[Consts.TypeConst.levelStartUp] = LevelStartUp.None;
        ConstsEnv[Consts.TypeConst.installProtocolDriver] = false;

        // Option names match exactly and case-sensitively, and unknown arguments are skipped. An
        // option that takes a value reads the next argument verbatim and advances i past it. So
        // ["--logs", "/var/l", "--protocol"] sets pathLogs to /var/l and installProtocolDriver to
        // true. A value option in last position has nothing to read and is ignored.
        int cntParams = cmdParams.Length;

        for (int i = 0; i < cntParams; i++)
        {
            switch (cmdParams[i])
            {
                case "--config":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathConfig] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--logs":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathLogs] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--langs":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathLangs] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--backup":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathBackup] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--update":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathUpdate] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--reports":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.pathReports] = cmdParams[i + 1];
                        i++;
                    }
                    break;
                case "--startup":
                    if (i < cntParams - 1)
                    {
                        // The value is matched ignoring case, so "user" selects LevelStartUp.User.
                        // Any other word is still consumed, and levelStartUp stays None.
                        switch (cmdParams[i + 1])
                        {
                            case string x when string.Compare(x, "OS", StringComparison.OrdinalIgnoreCase) == 0:
                                ConstsEnv[Consts.TypeConst.levelStartUp] = LevelStartUp.OS;
                                break;
                            case string x when string.Compare(x, "User", StringComparison.OrdinalIgnoreCase) == 0:
                                ConstsEnv[Consts.TypeConst.levelStartUp] = LevelStartUp.User;
                                break;
                            default:
                                break;
                        }
                        i++;
                    }
                    break;
                case "--protocol":
                    // This is a flag without a value, so i is not advanced.
                    ConstsEnv[Consts.TypeConst.installProtocolDriver] = true;
                    break;
                case "--loaddriver":
                    if (i < cntParams - 1)
                    {
                        ConstsEnv[Consts.TypeConst.installPOSTerminalDriver] = cmdParams[i + 1];
                        i++;
                    }
                    break;
            }
        }
        // Defaults apply only where no option set a path. No option above sets pathDB, so it comes
        // from the program folder. Example: with pathApp /opt/app and no --logs, pathLogs becomes
        // /opt/app/logs.
        verifyPath(Consts.TypeConst.pathConfig, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "config"));
        verifyPath(Consts.TypeConst.pathLogs, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "logs"));
        verifyPath(Consts.TypeConst.pathLangs, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "localization"));
        verifyPath(Consts.TypeConst.pathBackup, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "backup"));
        verifyPath(Consts.TypeConst.pathUpdate, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "update"));
        verifyPath(Consts.TypeConst.pathReports, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "reports"));
        verifyPath(Consts.TypeConst.pathDB, Path.Combine((string)ConstsEnv[Consts.TypeConst.pathApp], "db"));
    }

    /// <summary>
    /// Stores directoryName under paramName when the stored value is absent, not a string, or
    /// whitespace. It then logs a Fatal entry if the resulting folder is reported missing. A
    /// missing folder is only logged and does not stop construction.
    /// </summary>
    private void verifyPath(Consts.TypeConst paramName, string directoryName)
    {
        // проверяем, существует ли входящий параметр и если он пуст, то присваиваем директорию программы
        string path = ConstsEnv[paramName] as string;

        if (string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(directoryName))
        {
            path = directoryName;
            ConstsEnv[paramName] = directoryName;
        }

        if (!new DirectoryInfo(path).DirectoryExists(true))
        {
            Log.Fatal("Path not found > " + path);
        }
    }
}

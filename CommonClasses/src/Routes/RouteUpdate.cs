using System.Linq;
using CommonClasses.ClassesExtension;

namespace CommonClasses.Routes
{
    /// <summary>
    /// Routes of the update service, relative to the base address of Routes:
    /// components/{component}/channels                                 channel list
    /// components/{component}/channels/{channel}                       newest version of the channel
    /// components/{component}/channels/{channel}/updates?version={v}   versions of the channel newer than v
    /// components/{component}/updates?version={v}                     versions of every channel newer than v
    /// components/{component}/versions/{version}                       one version
    /// components/{component}/versions/{version}/{platform}/files      file list with MD5; /files/{file} gives a file
    /// components/{component}/versions/{version}/{platform}/install    link to the installer (archive: the archive)
    /// components/{component}/latest/{platform}/install                link to the installer of the newest version
    /// </summary>
    public static class RouteUpdate
    {
        private static string Component(string component, params string[] parts)
        {
            return Routes.RoutePath(new[] { "components", component }.Concat(parts).ToArray());
        }

        private static string Version(string component, string version, string platform, string kind)
        {
            return Component(component, "versions", version, platform, kind);
        }

        private static string Query(string currentVersion)
        {
            return "?version=" + System.Uri.EscapeDataString(currentVersion ?? "");
        }

        /// <summary>
        /// True when the channel holds versions newer than currentVersion; versionInfo is the newest,
        /// critical when any of them is
        /// </summary>
        public static bool GetCheckUpdateInformation(Routes route, string component, string channel, string currentVersion, out VersionInfo versionInfo)
        {
            versionInfo = null;

            var updates = route.GetJson<VersionInfo[]>(Component(component, "channels", channel, "updates") + Query(currentVersion));
            if (updates == null || updates.Length == 0)
            {
                return false;
            }

            versionInfo = updates.Last();
            versionInfo.critical_update = updates.Any(u => u.critical_update);
            return true;
        }

        public static Channel[] GetChannels(Routes route, string component)
        {
            return route.GetJson<Channel[]>(Component(component, "channels")) ?? new Channel[0];
        }

        public static VersionInfo GetActualVersion(Routes route, string component, string channel)
        {
            return route.GetJson<VersionInfo>(Component(component, "channels", channel));
        }

        /// <summary>
        /// True when there are versions newer than currentVersion in any channel, oldest first
        /// </summary>
        public static bool GetUpdatesInfo(Routes route, string component, string currentVersion, out VersionInfo[] versionInfo)
        {
            versionInfo = route.GetJson<VersionInfo[]>(Component(component, "updates") + Query(currentVersion));
            return versionInfo != null && versionInfo.Length > 0;
        }

        public static VersionInfo GetDetailVersionInfo(Routes route, string component, string version)
        {
            return route.GetJson<VersionInfo>(Component(component, "versions", version));
        }

        /// <summary>
        /// Files of the version for the platform: path relative to the application folder ('/' separated) and MD5;
        /// null when the server can't be asked
        /// </summary>
        public static FileData[] GetFilesChanges(Routes route, string component, string version, string platform)
        {
            return route.GetJson<FileData[]>(Version(component, version, platform, "files"));
        }

        public static string GetInstallPackage(Routes route, string component, string version, string platform)
        {
            return route.GetJson<string>(Version(component, version, platform, "install")) ?? string.Empty;
        }

        public static string GetLastInstallPackage(Routes route, string component, string platform)
        {
            return route.GetJson<string>(Component(component, "latest", platform, "install")) ?? string.Empty;
        }

        public static string GetArchivePackage(Routes route, string component, string version, string platform)
        {
            return route.GetJson<string>(Version(component, version, platform, "archive")) ?? string.Empty;
        }

        /// <summary>
        /// URI of one file of the version; null without a client
        /// </summary>
        public static string GetDownloadFile(Routes route, string component, string version, string platform, string filename)
        {
            if (route.client == null)
            {
                return null;
            }

            return new System.Uri(route.client.BaseAddress, Version(component, version, platform, "files") + "/" + Routes.RoutePath(filename)).AbsoluteUri;
        }

        /// <summary>
        /// Download one file of the version to destPath (named destFile when given); returns its local path or null
        /// </summary>
        public static string GetDownloadFile(Routes route, string component, string version, string platform, string filename, string destPath, string destFile = "")
        {
            return route.Download(Version(component, version, platform, "files") + "/" + Routes.RoutePath(filename), destPath, destFile);
        }
    }
}

/*
 * Keeps an installed application in step with an update server: it asks for channels, versions and
 * per-file MD5 lists, downloads differing files into a per-version staging folder under
 * PathUpdate, backs up the install and starts an external updater or a generated batch script.
 * Every server call goes through IsConnected, which builds the route once from Server, Port,
 * Service and APIVersion, so later changes to those four are not picked up. StartCheckUpdates
 * polls on an interval and stages new versions through isVersionLoaded, while StartLoadUpdate does
 * a full staging pass and reports through UpdateLoadError and UpdateIsReady. A marker file,
 * update.ver, in PathUpdate holds the last staged version, and its write time drives the countdown
 * behind UpdateNow, UpdateDay and OnChangeUpdateDay.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;
using Serilog;
using WebSocketSharp;
using System.Text.Json.Serialization;

using CommonClasses.ClassesExtension;
using CommonClasses.Routes;

namespace CommonClasses
{
    public class Update
    {
        #region - Private fields -
        /// <summary>
        /// Name of the marker file written to PathUpdate after a version is fully staged; its text
        /// is read by LastLoadedVersion and its last write time by GetLastTimeUpdateVersion.
        /// </summary>
        const string filenameUpdateVer = "update.ver";
        /// <summary>
        /// Executable started by RunUpdate from PathApplication; a copy found in the staged version
        /// folder is moved over it first.
        /// </summary>
        const string filenameUpdater = "paylink_updater.exe";
        /// <summary>
        /// Constant switch for RunUpdate: while true the updater executable is tried first, and the
        /// batch script runs only if the updater could not be started.
        /// </summary>
        const bool isLastVersionUpdater = true;

        private Routes.Routes route;

        /// <summary>
        /// Guards _isRunUpdateLoad so that only one StartLoadUpdate pass runs at a time.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Set once IsConnected gets a client from the route; after it turns true nothing in this
        /// class checks the connection again.
        /// </summary>
        private bool _isConnected;
        private bool _isRunUpdateLoad = false;

        private string _server = string.Empty;
        private string _service = string.Empty;
        private string _apiVersion = string.Empty;
        private string _component = string.Empty;
        private string _channel = string.Empty;
        private string _OS = string.Empty;
        private string _currentVersion = string.Empty;

        /// <summary>
        /// Backing store for InfoUpdates; StartCheckUpdates fills it with a single entry for each
        /// newly found version.
        /// </summary>
        private Routes.VersionInfo[] _infoUpdates;
        private bool _needUpdateLoad = false;
        private bool _updateLoadError = false;
        private bool _updateIsReady = false;
        
        private int _port = 0;
        /// <summary>
        /// Polling interval in seconds, 3600 being one hour; StartCheckUpdates overwrites it with
        /// its own argument.
        /// </summary>
        private int _freqCheckUpdate = 3600;
        /// <summary>
        /// True when a channel change could not clear the update directory; while it is set,
        /// StartCheckUpdates skips its server checks.
        /// </summary>
        private bool _channelChanged = false;
        /// <summary>
        /// Set by StartCheckUpdates when a newer version is seen; until then WaitUpdateDay and
        /// SendMessageUpdateDay raise no OnChangeUpdateDay.
        /// </summary>
        private bool _isAvaiableUpdate = false;
        private bool _updateOnStartApplication = false;

        /// <summary>
        /// Number of days to wait after a version is staged before UpdateNow turns true.
        /// </summary>
        private uint _waitUpdateDay = 0;
        private bool _sendMessageUpdateDay = false;
        /// <summary>
        /// Days left before the update is due, recomputed by each read of UpdateNow; it can go
        /// negative, and UpdateDay clamps it to zero.
        /// </summary>
        private int _updateDay = 0;
        private bool _updateNow = false;

        private string _pathApplication = string.Empty;
        private string _pathBackup = string.Empty;
        private string _pathUpdate = string.Empty;
        #endregion

        #region - Get, Set string params -
        [JsonIgnore]
        public Routes.VersionInfo[] InfoUpdates
        {
            get { return _infoUpdates; }
            // Raises OnInfoUpdatesChanged on every assignment, even when the same array is set
            // again.
            private set { _infoUpdates = value; OnInfoUpdatesChanged?.Invoke(this, new InfoUpdatesChangedEventArgs(_infoUpdates)); }
        }
        public event EventHandler<InfoUpdatesChangedEventArgs> OnInfoUpdatesChanged;
        [JsonIgnore]
        public bool NeedUpdateLoad
        {
            get { return _needUpdateLoad; }
            // The event fires only on a change from false to true; setting false is silent. In
            // this class the setter is only ever given true, so the event can fire at most once
            // per instance.
            private set { if (_needUpdateLoad != value) { _needUpdateLoad = value; if (_needUpdateLoad) { OnNeedUpdateLoad?.Invoke(this, new NeedUpdateLoadEventArgs(_needUpdateLoad)); } } }
        }
        public event EventHandler<NeedUpdateLoadEventArgs> OnNeedUpdateLoad;
        [JsonIgnore]
        public bool UpdateLoadError
        {
            // Same pattern as NeedUpdateLoad: OnUpdateLoadError fires only when the flag changes
            // to true.
            private set { if (_updateLoadError != value) { _updateLoadError = value; if (_updateLoadError) { OnUpdateLoadError?.Invoke(this, new UpdateLoadErrorEventArgs(_updateLoadError)); } } }
            get { return _updateLoadError; }
        }
        public event EventHandler<UpdateLoadErrorEventArgs> OnUpdateLoadError;
        [JsonIgnore]
        public bool UpdateIsReady
        {
            // OnUpdateIsReady fires only on a change to true; StartLoadUpdate and isVersionLoaded
            // also set it back to false without an event.
            private set { if (_updateIsReady != value) { _updateIsReady = value; if (_updateIsReady) { OnUpdateIsReady?.Invoke(this, new UpdateIsReadyEventArgs(_updateIsReady)); } } }
            get { return _updateIsReady; }
        }
        public event EventHandler<UpdateIsReadyEventArgs> OnUpdateIsReady;
        public string Server
        {
            get { return _server; }
            set { if (!_server.Equals(value)) { _server = value; } }
        }
        public int Port
        {
            get { return _port; }
            set { if (_port != value) { _port = value; } }
        }
        public string Service
        {
            get { return _service; }
            set { if (!_service.Equals(value)) { _service = value; } }
        }
        public string APIVersion
        {
            get { return _apiVersion; }
            set { if (!_apiVersion.Equals(value)) { _apiVersion = value; } }
        }
        public string Component
        {
            get { return _component; }
            set { if (!_component.Equals(value)) { _component = value; } }
        }
        public string Channel
        {
            get { return _channel; }
            // Changing from a non-empty channel empties PathUpdate through DeleteUpdateDirectory,
            // and _channelChanged becomes true only if that clearing failed. The first assignment,
            // from the empty initial value, deletes nothing.
            set { if (!_channel.Equals(value)) { _channelChanged = (!string.IsNullOrEmpty(_channel) ? !DeleteUpdateDirectory(PathUpdate) : false); _channel = value; } }
        }
        /// <summary>
        /// Platform name taken from the attribute of the matching OSFamily member
        /// </summary>
        public string OS
        {
            get 
            {
                try
                {
                    // The value is computed once and cached; a value set through the setter is
                    // returned as is.
                    if (_OS.IsNullOrEmpty())
                    {                    
                        switch (Environment.OSVersion.Platform)
                        {
                            case PlatformID.Win32S:
                            case PlatformID.Win32Windows:
                            case PlatformID.Win32NT:
                                // Reads the first named argument of the single custom attribute on
                                // OSFamily.win_x86 and uses its value as the platform name. Only
                                // the three Windows platform IDs are handled, so on other systems
                                // _OS stays empty unless set explicitly. Reflection failures are
                                // logged and leave it empty.
                                _OS = typeof(OSFamily).GetMember(OSFamily.win_x86.ToString())[0].CustomAttributes.SingleOrDefault().NamedArguments[0].TypedValue.Value.ToString();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Fatal("Get value 'OS' > " + ex.Message);
                }

                return _OS;
            }

            set 
            {
                if (!_OS.Equals(value))
                {
                    _OS = value;
                }
            }
        }
        [JsonIgnore]
        public Routes.VersionInfo LastVersionInfo
        {
            // Not cached: every read goes to the server through GetActualVersion, and it returns
            // null when Channel is empty or there is no connection.
            get => GetActualVersion();
        }
        public string LastVersion
        {
            // Null whenever LastVersionInfo is null, so callers such as RunUpdate test it with
            // IsNullOrWhiteSpace.
            get => LastVersionInfo?.version;
        }
        [JsonIgnore]
        public bool isCriticalLastVersion
        {
            get
            {
                var lastVersionInfo = LastVersionInfo;
                return lastVersionInfo != null && lastVersionInfo.critical_update;
            }
        }
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set { if (!_currentVersion.Equals(value)) { _currentVersion = value; } }
        }
        public bool UpdateOnStartApplication
        {
            get { return _updateOnStartApplication; }
            set { if (_updateOnStartApplication != value) { _updateOnStartApplication = value; } }
        }
        /// <summary>
        /// Store frequency update checking in seconds
        /// </summary>
        public int FreqCheckUpdate
        {
            get { return _freqCheckUpdate; }
            set { if (!_freqCheckUpdate.Equals(value)) { _freqCheckUpdate = value; } }
        }
        public uint WaitUpdateDay
        {
            get { return _waitUpdateDay; }
            // When an update is known, it sends the recalculated day count: 0 if UpdateNow is
            // true, otherwise UpdateDay. UpdateNow is read first because it refreshes _updateDay,
            // which UpdateDay then returns.
            set { if (!_waitUpdateDay.Equals(value)) { _waitUpdateDay = value; if(_isAvaiableUpdate) { int updateDay = UpdateNow ? 0 : UpdateDay; OnChangeUpdateDay?.Invoke(this, new ChangeUpdateDayEventArgs(updateDay)); } } }
        }
        public bool SendMessageUpdateDay
        {
            // Write-only switch; only turning it on raises OnChangeUpdateDay, using the same
            // 0-or-remaining-days value as WaitUpdateDay.
            set { if (!_sendMessageUpdateDay.Equals(value)) { _sendMessageUpdateDay = value; if (_sendMessageUpdateDay && _isAvaiableUpdate) { int updateDay = UpdateNow ? 0 : UpdateDay; OnChangeUpdateDay?.Invoke(this, new ChangeUpdateDayEventArgs(updateDay)); } } }
        }
        public event EventHandler<ChangeUpdateDayEventArgs> OnChangeUpdateDay;
        [JsonIgnore]
        public int UpdateDay
        {
            // Clamps the countdown at zero: with WaitUpdateDay 3 and 5 days elapsed, _updateDay is
            // -2 and this returns 0.
            get => _updateDay >= 0 ? _updateDay : 0;
            private set { if (_updateDay != value) { _updateDay = value; } }
        }
        [JsonIgnore]
        public bool UpdateNow
        {
            get
            {
                // Days elapsed since update.ver was last written; if the file is missing,
                // GetLastTimeUpdateVersion returns now, so the elapsed count is 0 and the full
                // wait remains.
                TimeSpan ts = DateTime.Now - GetLastTimeUpdateVersion();
                // Example: WaitUpdateDay 7 and update.ver written 3 days and 5 hours ago give
                // ts.Days 3 and _updateDay 4, so the update is not due yet unless the latest
                // version is marked critical.
                _updateDay = (int)WaitUpdateDay - ts.Days;
                // isCriticalLastVersion makes a server request, so each read of UpdateNow costs a
                // round trip when Channel is set.
                _updateNow = isCriticalLastVersion || _updateDay <= 0;
                return _updateNow;
            }
        }
        public string PathApplication
        {
            get { return _pathApplication; }
            set { if (!_pathApplication.Equals(value)) { _pathApplication = value; } }
        }
        public string PathBackup
        {
            get { return _pathBackup; }
            set { if (!_pathBackup.Equals(value)) { _pathBackup = value; } }
        }
        public string PathUpdate
        {
            get { return _pathUpdate; }
            set { if (!_pathUpdate.Equals(value)) { _pathUpdate = value; } }
        }
        #endregion

        public Update() { }
        public Update(string server, int port, string service, string apiVersion, string component)
        {
            // Channel is not set here, so the caller assigns it later; until then
            // GetActualVersion() and LastVersion return null.
            Server = server; Port = port; Service = service; APIVersion = apiVersion; Component = component;
        }
        public Update(string server, int port, string service, string apiVersion, string component, string channel)
        {
            // Channel starts empty, so assigning it in the constructor never clears the update
            // directory.
            Server = server; Port = port; Service = service; APIVersion = apiVersion; Component = component; Channel = channel;
        }

        #region - Private methods -
        /// <summary>
        /// Create route for connect to update server
        /// </summary>
        /// <returns></returns>
        private bool CreateRoute()
        {
            // Stays false only if building the Routes object throws; the exception message is
            // logged.
            bool isCreateRoute = false;

            try
            {
                route = new Routes.Routes()
                {
                    server = Server,
                    port = Port,
                    service = Service,
                    apiVersion = APIVersion
                };

                isCreateRoute = true;
            }
            catch (Exception ex) { Log.Fatal(ex.Message ?? ""); }

            return isCreateRoute;
        }
        /// <summary>
        /// Check connectivity
        /// </summary>
        /// <returns></returns>
        private bool IsConnected()
        {
            // The route is created lazily and kept; a failed creation leaves it null, so the next
            // call tries again.
            if (route == null)
            {
                if (!CreateRoute()) { return false; };
            }

            // A failed CreateClient leaves the flag false, so each later public call retries the
            // connection.
            if (!_isConnected)
            {
                _isConnected = route.CreateClient();
            }

            return _isConnected;
        }
        #endregion

        #region - GET requests -

        #region - IsUpdateAvailable -

        /// <summary>
        /// is update available
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="currentVersion"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public bool IsUpdateAvailable(string channel, string currentVersion, out Routes.VersionInfo versionInfo)
        {
            // The out value is cleared first so that it is null when the connection fails.
            versionInfo = null;

            if (!IsConnected()) 
            { 
                return false; 
            }

            // The result and versionInfo come from RouteUpdate; StartCheckUpdates still compares
            // versionInfo.actual_version with its own last version before it treats the update as
            // new.
            return RouteUpdate.GetCheckUpdateInformation(route, Component, channel, currentVersion, out versionInfo);
        }

        #endregion

        #region - GetChannels -

        /// <summary>
        /// Get program channels
        /// </summary>
        /// <returns></returns>
        public Routes.Channel[] GetChannels()
        {
            if (!IsConnected()) 
            { 
                // Without a connection the result is an empty array, not null, unlike the other
                // queries here, which return null, false or an empty string.
                return new Channel[0]; 
            }

            return RouteUpdate.GetChannels(route, Component);
        }

        #endregion

        #region - GetActualVersion -

        /// <summary>
        /// Get last version
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public VersionInfo GetActualVersion(string channel)
        {
            if (!IsConnected()) { return null; }

            return RouteUpdate.GetActualVersion(route, Component, channel);
        }

        /// <summary>
        /// Get last version from current instance channel
        /// </summary>
        /// <returns></returns>
        public VersionInfo GetActualVersion()
        {
            if (Channel.IsNullOrEmpty()) { return null; }

            return GetActualVersion(Channel);
        }
        #endregion

        #region - GetActualVersionInfo -

        /// <summary>
        /// Get detail last information version
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public VersionInfo GetActualVersionInfo(string channel)
        {
            if (!IsConnected()) { return null; }

            // First request: the channel's current version summary, whose actual_version names the
            // release.
            var infoActualVersion = RouteUpdate.GetActualVersion(route, Component, channel);
            var lastVersion = (infoActualVersion != null) ? infoActualVersion.actual_version : null;

            if (!string.IsNullOrEmpty(lastVersion))
            {
                var versionInfo = RouteUpdate.GetDetailVersionInfo(route, Component, lastVersion);

                if (versionInfo != null)
                {
                    // The detail record gets the version string from the summary, so callers can
                    // read .version on either kind of result.
                    versionInfo.version = lastVersion;
                    return versionInfo;
                }
            }

            // Falls back to the summary when there is no actual_version or the detail request
            // returns null; it is null only if the first request also failed.
            return infoActualVersion;
        }

        /// <summary>
        /// Get detail last information version from current instance channel
        /// </summary>
        /// <returns></returns>
        public VersionInfo GetActualVersionInfo()
        {
            if (Channel.IsNullOrEmpty()) { return null; }
            return GetActualVersionInfo(Channel);
        }

        #endregion

        #region - GetUpdatesInfo -

        /// <summary>
        /// Получить все доступные обновления
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <param name="versionInfo"></param>
        /// <returns></returns>
        public bool GetUpdatesInfo(string currentVersion, out Routes.VersionInfo[] versionInfo)
        {
            versionInfo = null;

            if (!IsConnected()) 
            { 
                return false; 
            }

            return RouteUpdate.GetUpdatesInfo(route, Component, currentVersion, out versionInfo);
        }

        #endregion

        #region - GetDetailVersionInfo -

        /// <summary>
		/// Get detail version information
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		public VersionInfo GetDetailVersionInfo(string version)
        {
            if (!IsConnected()) 
            { 
                return null; 
            }

            return RouteUpdate.GetDetailVersionInfo(route, Component, version);
        }

        #endregion

        #region - GetFilesChanges -

        /// <summary>
		/// Get list changed files
		/// </summary>
		/// <param name="version"></param>
		/// <param name="platform"></param>
		/// <returns></returns>
		public FileData[] GetFilesChanges( string version, string platform)
        {
            if (!IsConnected()) 
            { 
                return null; 
            }

            return RouteUpdate.GetFilesChanges(route, Component, version, platform);
        }

        #endregion

        #region - GetInstallPackage -

        /// <summary>
        /// Get link from installed package
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public string GetInstallPackage(string version, string platform)
        {
            if (!IsConnected()) 
            { 
                return string.Empty; 
            }

            return RouteUpdate.GetInstallPackage(route, Component, version, platform);
        }

        /// <summary>
        /// Get link from last installed package 
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public string GetLastInstallPackage(string platform)
        {
            if (!IsConnected()) 
            { 
                return string.Empty; 
            }

            return RouteUpdate.GetLastInstallPackage(route, Component, platform);
        }

        /// <summary>
        /// Get link from archive package
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public string GetArchivePackage(string version, string platform)
        {
            if (!IsConnected()) { return string.Empty; }

            return RouteUpdate.GetArchivePackage(route, Component, version, platform);
        }

        #endregion

        #region - GetDownloadFile -
        /// <summary>
        /// Get URI for downloading file
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string GetDownloadFile(string version, string platform, string filename)
        {
            if (!IsConnected()) 
            { 
                return null; 
            }

            return RouteUpdate.GetDownloadFile(route, Component, version, platform, filename);
        }

        /// <summary>
        /// Get URI for downloading file and try download
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <param name="filename"></param>
        /// <param name="destPath"></param>
        /// <returns></returns>
        public string GetDownloadFile(string version, string platform, string filename, string destPath, string destFile = "")
        {
            if (!IsConnected()) 
            { 
                return null; 
            }

            if (!PathExists(destPath)) 
            { 
                return null; 
            }

            return RouteUpdate.GetDownloadFile(route, Component, version, platform, filename, destPath, destFile);
        }

        #endregion

        #region - CompareFiles -

        /// <summary>
		/// Get hash md5 file
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private static string GetMD5HashFromFile(string filename)
        {
            // A missing file hashes to an empty string, which never equals a non-empty server
            // hash, so CompareFiles treats missing files as changed.
            if (!File.Exists(filename))
            {
                return string.Empty;
            }

            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                // Produces 32 lowercase hex characters without dashes, the form compared with
                // FileData.md5.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Get list of files for update
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public FileData[] CompareFiles(string version, string platform, string path)
        {
            FileData[] changedFiles = new FileData[0];
            var changes = GetFilesChanges(version, platform);
            // Null, not an empty array, signals that the server list could not be fetched; an
            // empty array means every file matched.
            if (changes == null) { return null; }
            foreach (var change in changes)
            {
                // Each server entry is hashed at path joined with its relative file name; the
                // entries that differ or are missing are collected in server order.
                if (change.md5 != GetMD5HashFromFile(Path.Combine(path, change.file)))
                {
                    changedFiles = changedFiles.Append(change).ToArray();
                }
            }

            return changedFiles;
        }

        /// <summary>
        /// Get list of files for update
        /// </summary>
        /// <param name="pathSource"></param>
        /// <param name="changedFiles"></param>
        /// <returns></returns>
        public FileData[] CompareFiles(string pathSource, FileData[] changedFiles)
        {
            FileData[] changesFiles = new FileData[0];

            // Null or empty input returns null rather than an empty array.
            if ((changedFiles == null) || (changedFiles.Length == 0)) { return null; }

            foreach (var file in changedFiles)
            {
                // Keeps only the entries whose copy under pathSource still does not match the
                // expected hash; StartLoadUpdate uses this to find files that the staging folder
                // still lacks.
                if (file.md5 != GetMD5HashFromFile(Path.Combine(pathSource, file.file)))
                {
                    changesFiles = changesFiles.Append(file).ToArray();
                }
            }

            return changesFiles;
        }
        #endregion

        #region - VerifyDirectory -

        /// <summary>
        /// Check application directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool PathExists(string path)
        {
            // Despite the name, a missing directory is created here, along with any missing
            // parents, so every caller that checks a destination also creates it.
            if (Directory.Exists(path))
            {
                return true;
            }
            else
            {
                string currentPath = string.Empty;
                try
                {
                    // Splitting on both separator kinds drops empty pieces, so doubled or trailing
                    // separators are harmless.
                    var subDirectories = path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var subDir in subDirectories)
                    {
                        currentPath = currentPath == string.Empty ? subDir.Contains(":") ? subDir + @"\" : Path.Combine(Path.GetPathRoot(path), subDir) : Path.Combine(currentPath, subDir);
                        if (!Directory.Exists(currentPath))
                        {
                            Directory.CreateDirectory(currentPath);
                        }
                    }
                }
                catch (Exception ex) { Log.Fatal(ex.Message ?? ""); }

                // The result is whether the last path built exists; creation errors are logged
                // instead of thrown.
                return Directory.Exists(currentPath);
            }
        }

        public bool VerifyDirectory(string sourceFilePath, string destinationFilePath, out FileData[] changedFiles)
        {
            changedFiles = null;

            if (!PathExists(sourceFilePath) || !PathExists(destinationFilePath)) 
            { 
                return false; 
            }

            // Both directories are created if missing; the result and the changed-file list come
            // from the DirectoryCompare extension on the destination.
            return new DirectoryInfo(destinationFilePath).DirectoryCompare(sourceFilePath, out changedFiles);
        }
        #endregion

        #region - CreateBackup -

        public bool CreateBackup(string version, string path, string pathBackup)
        {
            bool isCreatedBackup = false;

            // Backups are grouped by version: pathBackup/version, created if it does not exist.
            var pathBackupVersion = Path.Combine(pathBackup, version);

            if (!PathExists(pathBackupVersion))
            {
                return false;
            }

            // Only the top-level files of the install are copied here; the recursive copy is
            // limited to the two folders listed below.
            isCreatedBackup = CopyFiles(path, pathBackupVersion);

            if (isCreatedBackup)
            {
                // Both folders must exist under path: Directory.GetFiles throws for a missing
                // source, CopyFiles turns that into false, and the whole backup then reports
                // failure.
                foreach (string dir in new string[] { "config", "localization"})
                {
                    isCreatedBackup = CopyDirectory(Path.Combine(path, dir), Path.Combine(pathBackupVersion, dir));
                    if (!isCreatedBackup)
                    {
                        break;
                    }
                }
            }

            return isCreatedBackup;
        }
        private bool CopyFiles(string fromDirectory, string toDirectory)
        {
            bool isCopyFiles = true;

            // The destination is created on demand; false comes back only if it cannot be created.
            if (!PathExists(toDirectory))
            {
                return false;
            }

            try
            {
                // Copy files
                foreach (string sourcePath in Directory.GetFiles(fromDirectory))
                {
                    try
                    {
                        // Existing files in the backup are overwritten, so a second backup of the
                        // same version replaces the first.
                        File.Copy(sourcePath, Path.Combine(toDirectory, Path.GetFileName(sourcePath)), true);
                    }
                    catch (Exception ex)
                    {
                        Log.Fatal(ex.Message ?? "");
                        isCopyFiles = false;
                    }

                    // Copying stops at the first failing file; files already copied stay in place.
                    if (!isCopyFiles)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
                isCopyFiles = false;
            }

            return isCopyFiles;
        }
        private bool CopyDirectory(string fromDirectory, string toDirectory)
        {
            bool isCopyDirectory = true;

            // The destination subfolder is created before anything is copied into it.
            if (!PathExists(toDirectory))
            {
                return false;
            }

            try
            {
                // Copy files
                isCopyDirectory = CopyFiles(fromDirectory, toDirectory);
                if(isCopyDirectory)
                {
                    // Copy subdirectories
                    foreach (var subDirectory in Directory.GetDirectories(fromDirectory))
                    {
                        // Recursion mirrors each subfolder under the same name and stops at the
                        // first subtree that fails.
                        isCopyDirectory = CopyDirectory(subDirectory, Path.Combine(toDirectory, Path.GetFileName(subDirectory)));
                        if (!isCopyDirectory)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
                isCopyDirectory = false;
            }

            return isCopyDirectory;
        }
        #endregion

        #region - DownloadFilesChanged -
        private static bool IsInsideDirectory(string basePath, string relativePath)
        {
            string fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // The comparison ignores case. A relative name such as ..\x resolves above the base
            // and fails this test, while an absolute name replaces the base in Path.Combine and
            // fails too unless it lies under the base.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        public bool DownloadFilesChanged(string[] changedFiles, string pathUpdate)
        {
            bool isDownloaded = false;

            // The staging folder is created if needed; an empty list then succeeds without any
            // download.
            if (!PathExists(pathUpdate))
            {
                return false;
            }

            try
            {
                // Download files
                if (changedFiles.Length > 0)
                {
                    string resultDownload = null;
                    foreach (var sourceFile in changedFiles)
                    {
                        // One file outside the staging folder aborts the whole batch; files
                        // downloaded earlier in the loop stay on disk.
                        if (!IsInsideDirectory(pathUpdate, sourceFile))
                        {
                            Log.Fatal($"File '{sourceFile}' is outside of directory '{pathUpdate}'");
                            return false;
                        }

                        // Matches either separator style and any case, so Config/Server.JSON is
                        // caught as well.
                        if (sourceFile.ToLower().Contains(@"config\server.json") || sourceFile.ToLower().Contains(@"config/server.json"))
                        {
                            // The server config file is saved as server_new.json in its target
                            // folder instead of under its own name. Backslashes become forward
                            // slashes in the server-side name, and the version comes from
                            // LastVersion, which queries the server on each pass.
                            resultDownload = GetDownloadFile(LastVersion, OS, sourceFile.Replace(@"\", "/"), Path.GetDirectoryName(Path.Combine(pathUpdate, sourceFile)), "server_new.json");
                        }
                        else
                        {
                            resultDownload = GetDownloadFile(LastVersion, OS, sourceFile.Replace(@"\", "/"), Path.GetDirectoryName(Path.Combine(pathUpdate, sourceFile)));
                        }

                        // A null or blank result from GetDownloadFile counts as a failed download
                        // and stops the batch with false.
                        if (string.IsNullOrWhiteSpace(resultDownload))
                        {
                            return false;
                        }
                    }
                }

                // Reached only after every file was downloaded, or when the list was empty;
                // exceptions leave the result false.
                isDownloaded = true;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
            }

            return isDownloaded;
        }
        public bool DownloadFilesChanged(string version, string platform, string path)
        {
            bool isDownloaded = false;
            // Files are staged in path/version, while the hash comparison below runs against path
            // itself.
            var pathUpdate = Path.Combine(path, version);

            if (!PathExists(pathUpdate))
            {
                return false;
            }

            // Asks the server for the file list and keeps the entries whose hash under path
            // differs.
            var changedFiles = CompareFiles(version, platform, path);

            try
            {
                // Download files
                if (changedFiles.Length > 0)
                {
                    string resultDownload = null;
                    foreach (var item in changedFiles)
                    {
                        var sourceFile = item.file;
                        // Same containment rule as the string-array overload, applied to each
                        // FileData.file.
                        if (!IsInsideDirectory(pathUpdate, sourceFile))
                        {
                            Log.Fatal($"File '{sourceFile}' is outside of directory '{pathUpdate}'");
                            return false;
                        }

                        if (sourceFile.ToLower().Contains(@"config\server.json") || sourceFile.ToLower().Contains(@"config/server.json"))
                        {
                            // Unlike the other overload, this one uses the given version and
                            // platform and passes the file name without converting separators.
                            resultDownload = GetDownloadFile(version, platform, sourceFile, Path.GetDirectoryName(Path.Combine(pathUpdate, sourceFile)), "server_new.json");
                        }
                        else
                        {
                            resultDownload = GetDownloadFile(version, platform, sourceFile, Path.GetDirectoryName(Path.Combine(pathUpdate, sourceFile)));
                        }

                        if (string.IsNullOrWhiteSpace(resultDownload))
                        {
                            return false;
                        }
                    }
                }

                isDownloaded = true;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
            }

            return isDownloaded;
        }
        #endregion
        #endregion

        #region - Other -
        public bool MoveFile(string sourceFilePath, string destinationFilePath)
        {
            bool isMoved = false;

            // A missing source file returns false without touching the destination.
            if (File.Exists(sourceFilePath)) 
            {
                try
                {
                    Log.Information($"Moving file from '{sourceFilePath}' to '{destinationFilePath}'");

                    // Check if target file exists
                    if (File.Exists(destinationFilePath))
                    {
                        // File.Move(source, dest) throws IOException when dest exists, so an
                        // existing target is deleted first to make the move act as a replace.
                        File.Delete(destinationFilePath);
                    }

                    // Move the file
                    File.Move(sourceFilePath, destinationFilePath);
                    // Set only after the move returns; every exception type is logged and leaves
                    // the result false.
                    isMoved = true;
                }
                catch (ArgumentException ex)
                {
                    Log.Fatal(ex.Message ?? "");
                }                
                catch (IOException ex)
                {
                    Log.Fatal($"IOE > {ex.Message}");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Fatal(ex.Message ?? "");
                }
                catch (NotSupportedException ex)
                {
                    Log.Fatal(ex.Message ?? "");
                }
                catch (Exception ex) 
                {
                    Log.Fatal(ex.Message ?? "");
                }
            }

            return isMoved;
        }

        public bool isGreateOrEqualVersion(string currentVersion, string targetVersion)
        {
            try
            {
                // System.Version parsing: "1.2.10" against "1.2.9" compares 10 with 9 numerically,
                // so it counts as greater. Unspecified parts count as -1, so "1.2" is less than
                // "1.2.0".
                Version currVersion = new Version(currentVersion);
                Version targVersion = new Version(targetVersion);
                // Null input raises ArgumentNullException, which the ArgumentException handler
                // catches; any parse failure returns false.
                return currVersion >= targVersion;
            }
            catch (ArgumentException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            catch (FormatException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            catch (OverflowException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }

            return false;
        }
        public bool isGreateVersion(string currentVersion, string targetVersion)
        {
            try
            {
                Version currVersion = new Version(currentVersion);
                Version targVersion = new Version(targetVersion);
                // Strict form of isGreateOrEqualVersion: equal versions give false, and unparsable
                // input gives false as well.
                return currVersion > targVersion;
            }
            catch (ArgumentException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            catch (FormatException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            catch (OverflowException ex)
            {
                Log.Fatal(ex.Message ?? "");
            }

            return false;
        }

        private bool DeleteUpdateDirectory(string directoryPath)
        {
            // Empties the folder but keeps the folder itself; a missing folder is logged and still
            // counts as success.
            bool success = false;

            Log.Information($"Start delete files from directory {directoryPath}");
            try
            {
                DirectoryInfo directory = new DirectoryInfo(directoryPath);
                if (directory.Exists)
                {
                    // Top-level files are deleted one by one and each deletion is logged.
                    string[] files = Directory.GetFiles(directoryPath);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                        Log.Information($"Deleted file > {file}");
                    }

                    // Subfolders are removed recursively without per-file logging.
                    string[] subDirectories = Directory.GetDirectories(directoryPath);
                    foreach (string subDirectory in subDirectories)
                    {
                        Directory.Delete(subDirectory, true);
                    }
                }
                else
                {
                    Log.Information($"Directory {directoryPath} not found.");
                }

                // Only reached if nothing threw; a failure part-way leaves the directory partly
                // emptied and returns false.
                success = true;
            }
            catch (ArgumentException ex)
            {
                Log.Fatal("ArgumentException: " + ex.Message);
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Fatal("DirectoryNotFoundException: " + ex.Message);
            }
            catch (IOException ex)
            {
                Log.Fatal("IOException: " + ex.Message);
            }
            catch (System.Security.SecurityException ex)
            {
                Log.Fatal("SecurityException: " + ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Fatal("UnauthorizedAccessException: " + ex.Message);
            }
            catch (Exception ex)
            {
                Log.Fatal("Exception: " + ex.Message);
            }

            Log.Information($"Deleted files is {success}");

            return success;
        }

        #region - UpdateLoadMethods -
        /// <summary>
        /// Start check updates service
        /// </summary>
        /// <param name="secondsInterval"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StartCheckUpdates(int secondsInterval, System.Threading.CancellationToken cancellationToken)
        {
            // The last version seen starts at the installed version and moves forward each time a
            // newer one is found, so a version is reported only once per loop run.
            string lastVersion = CurrentVersion;
            string lastAvailableVersion;

            // The interval is stored in seconds and multiplied by 1000 for Task.Delay, so it must
            // stay at or below 2,147,483 for the product to fit in an int.
            FreqCheckUpdate = secondsInterval;

            while (!cancellationToken.IsCancellationRequested)
            {
                // While a channel change has left the update directory uncleared, the loop only
                // sleeps and makes no server calls.
                if (!_channelChanged)
                {
                    VersionInfo versionInfo;
                    if (IsUpdateAvailable(Channel, lastVersion, out versionInfo))
                    {
                        // The newer version number comes from actual_version, not version, on the
                        // check result.
                        lastAvailableVersion = versionInfo?.actual_version;
                        // Example: lastVersion 2.1.0 and actual_version 2.2.0 give
                        // not-greater-or-equal, so the update is new; if the server still reports
                        // 2.1.0, nothing happens.
                        if (!lastAvailableVersion.IsNullOrEmpty() && !isGreateOrEqualVersion(lastVersion, lastAvailableVersion))
                        {
                            // Enables the OnChangeUpdateDay notifications from WaitUpdateDay and
                            // SendMessageUpdateDay.
                            _isAvaiableUpdate = true;
                            lastVersion = lastAvailableVersion;
                            InfoUpdates = new VersionInfo[] { versionInfo };
                            // isVersionLoaded may download missing files into PathUpdate/version
                            // and sets UpdateIsReady itself; the result is assigned again here.
                            UpdateIsReady = isVersionLoaded(lastAvailableVersion);
                        }
                    }
                }

                // Cancellation ends the wait with TaskCanceledException, so the task ends
                // cancelled instead of leaving the loop normally.
                await Task.Delay(FreqCheckUpdate * 1000, cancellationToken);
            }
        }

        /// <summary>
        /// Start loading updates service
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StartLoadUpdate(System.Threading.CancellationToken cancellationToken)
        {            
            // The whole pass runs under the lock; a second caller that arrives while the flag is
            // set returns at once with no events and no state change.
            lock (_lock)
            {
                // The early return here comes before the try, so the finally below does not run
                // and the running pass keeps its flag.
                if (_isRunUpdateLoad)
                {
                    return;
                }

                _isRunUpdateLoad = true;

                // Starts as an error so that any early return or exception inside the try reports
                // UpdateLoadError true and UpdateIsReady false through the finally.
                var isLoadingErrors = true;
                string actualVersion = null;

                try
                {
                    // Needs a non-empty Channel and a working connection; a missing version,
                    // PathApplication or PathUpdate ends the pass as an error.
                    actualVersion = GetActualVersion()?.version;
                    // Returning here still runs the finally, so a missing setting is reported as a
                    // load error.
                    if (actualVersion.IsNullOrEmpty() || PathApplication.IsNullOrEmpty() || PathUpdate.IsNullOrEmpty()) 
                    {
                        return; 
                    }
                    
                    FileData[] changedFiles;
                    // The installed files are compared with the server's list for the actual
                    // version, and any differences are downloaded into PathUpdate/actualVersion.
                    // Entries named server_new.json are mapped back to server.json, so
                    // DownloadFilesChanged's config rule matches them and stores them as
                    // server_new.json again.
                    if (!new DirectoryInfo(PathApplication).DirectoryCompare(GetFilesChanges(actualVersion, OS), out changedFiles))
                    {
                        // load files to updateDirectory
                        isLoadingErrors = !DownloadFilesChanged((from item in changedFiles select item.file.Replace("server_new.json", "server.json")).ToArray(), Path.Combine(PathUpdate, actualVersion));
                    }

                    // create version backup
                    if (CreateBackup(CurrentVersion, PathApplication, PathBackup))
                    {
                        // After a successful backup, a second pass finds the files whose installed
                        // copy differs from the server hash.
                        var changedFileInCurrentDirectory = CompareFiles(actualVersion, OS, PathApplication);

                        if (changedFileInCurrentDirectory.Length > 0)
                        {
                            // Of those, only the files whose staged copy is still missing or wrong
                            // are downloaded. If either list is empty, the pass counts as
                            // successful. If the backup fails, the first download result stands,
                            // or the error state remains if no download ran.
                            FileData[] comparedFilesForClear = CompareFiles(Path.Combine(PathUpdate, actualVersion), changedFileInCurrentDirectory);
                            if (comparedFilesForClear.Length > 0)
                            {
                                // Only the relative names are passed on; DownloadFilesChanged
                                // rebuilds the target folders from them.
                                var sources = (from item in comparedFilesForClear select item.file).ToArray();
                                // load files, that contained in current version and will be replaced in next version
                                isLoadingErrors = !DownloadFilesChanged(sources, Path.Combine(PathUpdate, actualVersion));
                            }
                            else { isLoadingErrors = false; }
                        }
                        else { isLoadingErrors = false; }
                    }
                    // The marker file is written only on success, which restarts the day countdown
                    // used by UpdateNow.
                    if (!isLoadingErrors)
                    {
                        // create file-temp on downloaded files
                        CreateUpdateVersionFile(actualVersion);
                    }
                }
                finally
                {
                    // The two flags always end opposite; their events fire only when a flag
                    // changes to true.
                    UpdateLoadError = isLoadingErrors;
                    UpdateIsReady = !isLoadingErrors;
                    // Cleared in the finally so that an exception cannot leave later passes locked
                    // out.
                    _isRunUpdateLoad = false;
                }               
            }
        }        
        private void CreateUpdateVersionFile(string lastLoadedVersion)
        {
            try
            {
                // Overwrites update.ver with just the version text; its new write time becomes the
                // start of the waiting period.
                File.WriteAllText(Path.Combine(PathUpdate, filenameUpdateVer), lastLoadedVersion);
            }
            catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (PathTooLongException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (DirectoryNotFoundException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (IOException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (System.Security.SecurityException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (Exception ex) { Log.Fatal(ex.Message ?? ""); }
        }
        private DateTime GetLastTimeUpdateVersion()
        {
            // Defaults to now, so a missing marker or a failed read means zero elapsed days.
            DateTime lastTimeUpdate = DateTime.Now;

            try
            {
                string pathUpdateVer = Path.Combine(PathUpdate, filenameUpdateVer);
                if (File.Exists(pathUpdateVer))
                {
                    // File.GetLastWriteTime gives local time, matching the DateTime.Now it is
                    // compared with.
                    lastTimeUpdate = File.GetLastWriteTime(pathUpdateVer);
                }
            }
            catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (PathTooLongException ex) { Log.Fatal(ex.Message ?? ""); }

            return lastTimeUpdate;
        }

        [JsonIgnore]
        public string LastLoadedVersion
        {
            get
            {
                string lastLoadedVersion = string.Empty;

                try
                {
                    // The marker file is tried first; blank content is treated the same as no
                    // file.
                    string pathUpdateVer = Path.Combine(PathUpdate, filenameUpdateVer);
                    if (File.Exists(pathUpdateVer))
                    {
                        using (StreamReader reader = new StreamReader(pathUpdateVer))
                        {
                            string loadedLastVersion = reader.ReadToEnd();
                            if (!string.IsNullOrWhiteSpace(loadedLastVersion))
                            {
                                lastLoadedVersion = loadedLastVersion;
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(lastLoadedVersion))
                    {
                        // Without a staged marker, this falls back to the server's current version
                        // for the channel, which needs a connection and a non-empty Channel.
                        VersionInfo serverLastVersion = GetActualVersion();
                        if (serverLastVersion != null && !string.IsNullOrWhiteSpace(serverLastVersion.version))
                        {
                            lastLoadedVersion = serverLastVersion.version;
                        }
                    }
                }
                catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (PathTooLongException ex) { Log.Fatal(ex.Message ?? ""); }

                return lastLoadedVersion;
            }
        }        
        [JsonIgnore]
        public bool NewVersionLoadedToday
        {
            // TimeSpan.Days counts whole 24-hour periods, not calendar days: a marker written at
            // 23:00 and read at 08:00 the next morning gives 9 hours, so this is still true.
            get { return (DateTime.Now - GetLastTimeUpdateVersion()).Days == 0; }
        }
        public bool isVersionLoaded(string version)
        {
            bool result = false;

            try
            {
                // A version at or below CurrentVersion counts as loaded without any file checks.
                result = isGreateOrEqualVersion(CurrentVersion, version);

                if (!result)
                {
                    var directoryInfo = new DirectoryInfo(PathApplication);
                    // Entries whose name contains server.json are left out, so a differing server
                    // config never keeps a version from counting as loaded.
                    var filesForLoad = GetFilesChanges(version, OS).Where(fileData => !fileData.file.Contains("server.json")).ToArray();

                    // Only the list of files missing from the install is used; the returned flag
                    // is ignored and readiness depends on that list being empty.
                    DirectoryExtensions.DirectoryCompare(directoryInfo, filesForLoad, out var missingFiles);
                    result = missingFiles.Length == 0;

                    if (!result)
                    {
                        var pathUpdateVersion = new DirectoryInfo(Path.Combine(PathUpdate, version));
                        // If the staging folder for this version does not exist, nothing is
                        // downloaded and the version stays not loaded.
                        if (pathUpdateVersion.DirectoryExists(true))
                        {
                            // Checks which of the files missing from the install are also absent
                            // from, or different in, the staging folder.
                            result = DirectoryExtensions.DirectoryCompare(pathUpdateVersion, missingFiles, out var updatedFiles);

                            if (!result)
                            {
                                // Raises OnNeedUpdateLoad before the download starts, so listeners
                                // hear of it even if the download then fails.
                                NeedUpdateLoad = true;
                                result = DownloadFilesChanged((from item in updatedFiles select item.file).ToArray(), Path.Combine(PathUpdate, version));

                                if (result)
                                {
                                    // Marking the version as staged restarts the waiting period
                                    // behind UpdateNow and UpdateDay.
                                    CreateUpdateVersionFile(version);
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (DirectoryNotFoundException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (IOException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (System.Security.SecurityException ex) { Log.Fatal(ex.Message ?? ""); }
            catch (Exception ex) { Log.Fatal(ex.Message ?? ""); }

            // Every path, including exceptions, publishes the result through UpdateIsReady, which
            // notifies only on a change to true.
            UpdateIsReady = result;

            return result;
        }
        #endregion

        #region - RunUpdate -
        public void RunUpdate(string path, string pathUpdate, string newVersion, bool restartApplication = false)
        {
            // create version backup
            if (!CreateBackup(CurrentVersion, PathApplication, PathBackup))
            {
                // A failed backup is only logged; the update still goes ahead.
                Log.Fatal($"Can`t created backup {CurrentVersion}");
            }

            bool isRun = false;
            // The same value, 15, goes both into the updater's -si argument and into the script's
            // Timeout /T, which counts in seconds.
            int waitMsExit = 15;

            // Always true as a constant, so the updater is tried first and the script below is the
            // fallback.
            if (isLastVersionUpdater)
            {
                Log.Information($"Attempting to update using {filenameUpdater}");
                try
                {
                    string destFileUpdate = Path.Combine(PathApplication, filenameUpdater);
                    // A newer updater shipped inside the staged version folder replaces the one in
                    // the install before it is started.
                    string paylink_updater = Path.Combine(pathUpdate, newVersion, filenameUpdater);

                    // if new updater is exists
                    bool isReplaceLastUpdater = (File.Exists(paylink_updater)) ? MoveFile(paylink_updater, destFileUpdate) : true;

                    // With restartApplication true, the argument string becomes " -s True -si 15
                    // -fs True"; bool values format as True or False.
                    string arguments = string.Empty;

                    // The updater is started only if a shipped copy was moved successfully, or
                    // none was shipped, and an updater exists in PathApplication.
                    if (isReplaceLastUpdater && File.Exists(destFileUpdate))
                    {
                        // '-s True' restart app after update, default False
                        if (restartApplication)
                        {
                            arguments += $" -s {restartApplication}";
                        }

                        // '-si int_time' time in milliseconds to wait for the program to close (s/2)
                        arguments += $" -si {waitMsExit}";

                        // '-fs True' (recommend) forces terminate the process by path application, default False
                        bool forceTerminate = true;
                        if (forceTerminate)
                        {
                            arguments += $" -fs {forceTerminate}";
                        }

                        // Shell execution starts the updater as a separate process with its own
                        // window, so it can go on after this process exits.
                        var proc = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = destFileUpdate,
                                Arguments = arguments,
                                UseShellExecute = true,
                                CreateNoWindow = false
                            }
                        };
                        Log.Information(proc.StartInfo.FileName);
                        // isRun is set only after Start returns; any exception leaves it false and
                        // the script fallback runs.
                        proc.Start();
                        isRun = true;
                    }
                }
                catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (PathTooLongException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (InvalidOperationException ex) { Log.Fatal($"IOE > {ex.Message}"); }
                catch (System.ComponentModel.Win32Exception ex) { Log.Fatal($"Win32E > {ex.Message}"); }
                catch (Exception ex) { Log.Fatal($"Unhandled exception > {ex.Message}"); }
            }

            // Fallback: generates update.bat in pathUpdate that waits, copies the staged version
            // over path, optionally starts the application, and then deletes itself.
            if (!isRun)
            {
                Log.Information("Attempting to update using script");
                try
                {
                    // Build and run the copy script
                    string sourcePath = $"\"{Path.Combine(pathUpdate, newVersion)}\"";
                    // The script lives in the update root, not inside the version folder that it
                    // copies from.
                    string batUpdatePath = Path.Combine(pathUpdate, "update.bat");
                    // xcopy uses /S for subfolders, /H for hidden and system files and /Y to
                    // overwrite without asking. When no restart is wanted, that line is written as
                    // an empty line.
                    string[] batContent = new[]
                    {
                            "@echo off",
                            $"Timeout /T {waitMsExit} /Nobreak",
                            "cls",
                            $"xcopy {sourcePath}\\*.* /S /H /Y \"{path}\\\"",
                            restartApplication ? $"start \"\" \"{Path.Combine(path, "SelriVia.exe")}\"" : "",
                            $"del \"{batUpdatePath}\"",
                            "exit",
                        };

                    // Creating and closing the file first makes sure it exists before
                    // WriteAllLines replaces its content.
                    File.Create(batUpdatePath).Close();
                    File.WriteAllLines(batUpdatePath, batContent);

                    // Starts the script and returns without waiting; the process is expected to
                    // exit during the Timeout.
                    Process.Start(batUpdatePath);
                }
                catch (ArgumentException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (DirectoryNotFoundException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (IOException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (UnauthorizedAccessException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (NotSupportedException ex) { Log.Fatal(ex.Message ?? ""); }
                catch (System.ComponentModel.Win32Exception ex) { Log.Fatal($"Win32E > {ex.Message}"); }
                catch (ObjectDisposedException ex) { Log.Fatal($"ODE > {ex.Message}"); }
                catch (Exception ex) { Log.Fatal($"Unhandled exception > {ex.Message}"); }
            }
        }
        public void RunUpdate(bool restartApplication = false)
        {
            // Uses the server's current version for the channel, or, if that is unavailable, the
            // version from update.ver, which itself falls back to the server.
            var actualVersion = string.IsNullOrWhiteSpace(LastVersion) ? LastLoadedVersion : LastVersion;
            RunUpdate(PathApplication, PathUpdate, actualVersion, restartApplication);
        }
        #endregion
        #endregion
    }
}

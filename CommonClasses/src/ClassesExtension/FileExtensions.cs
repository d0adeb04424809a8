/*
 * Checks a directory tree against an expected list of files by relative path and MD5 hash, and
 * creates missing folders. DirectoryCompare gathers every file under the root and drops those
 * inside logs, update or backup folders. GetRelativeFileData then turns each remaining file into a
 * FileData by stripping the root and hashing it with GetMD5HashFromFile. The expected entries are
 * normalized in place, and a set difference using FileDataComparer keeps those that are absent
 * locally or differ. The string overload builds the expected list from a second directory and then
 * runs the same comparison.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System;
using System.Text.Json;
using System.Runtime.Serialization.Json;
using System.Collections;

namespace CommonClasses.ClassesExtension
{
    internal static class DirectoryExtensions
    {
        public static bool DirectoryExists(this DirectoryInfo directoryInfo)
        {
            return directoryInfo.Exists;
        }

        public static bool DirectoryExists(this DirectoryInfo directoryInfo, bool needCreate)
        {
            var result = directoryInfo.Exists;
            // When the folder is missing and needCreate is set, the result becomes
            // CreateDirectory's outcome, so true means the folder exists now.
            if (!result && needCreate)
                result = directoryInfo.CreateDirectory();
            return result;
        }

        /// <summary>
        /// Creates missing parents first, then the folder itself.
        /// </summary>
        public static bool CreateDirectory(this DirectoryInfo directoryInfo)
        {
            if (directoryInfo.Parent != null && !directoryInfo.Parent.Exists && !CreateDirectory(directoryInfo.Parent))
            {
                return false;
            }
            try
            {
                // A read-only parent makes this return false without trying to create the folder;
                // other IO failures are rethrown with the target path in the message.
                if (directoryInfo.Parent != null && (File.GetAttributes(directoryInfo.Parent.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    return false;
                }
                directoryInfo.Create();

                return true;
            }
            catch (IOException ioex)
            {
                throw new IOException("Failed to create directory " + directoryInfo.FullName + ".", ioex);
            }
        }

        /// <summary>
        /// Returns true only when every expected entry has a local file at the same relative path
        /// with the same hash; fileData receives the entries that fail this test.
        /// </summary>
        public static bool DirectoryCompare(this DirectoryInfo directoryInfo, FileData[] filesToCompare, out FileData[] fileData)
        {
            fileData = default;

            var rootDirectory = directoryInfo.FullName;

            var excludedDirectories = new List<string> { "logs", "update", "backup" };

            var pathToFiles = directoryInfo.GetFiles("*", SearchOption.AllDirectories);
            // The exclusion matches whole folder names on the relative path, so a folder such as
            // "mylogs" or "backups" is kept.
            var filtered = pathToFiles.Where(file =>
                !excludedDirectories.Any(excludedDir =>
                file.DirectoryName.Replace(rootDirectory, "").ToLower().Split(Path.DirectorySeparatorChar).Contains(excludedDir.ToLower()))
            );

            var files = filtered.Select(file => GetRelativeFileData(rootDirectory, file.FullName)).ToArray();

            foreach (var item in filesToCompare)
            {
                // This changes the caller's own entries. Separators become the platform's, and a
                // path containing server.json is renamed so it is matched against server_new.json,
                // e.g. config/server.json becomes config\server_new.json on Windows.
                item.file = item.file.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);

                if (item.file.Contains("server.json"))
                {
                    item.file = item.file.Replace("server.json", "server_new.json");
                }
            }

            //не все что локально должно быть на сервере
            fileData = filesToCompare.Except(files, new FileDataComparer()).ToArray();

            // fileData comes from Except, which yields distinct entries, so a duplicated expected
            // entry is reported once; local files that are not on the expected list are ignored.
            return fileData.Length == 0;
        }
        private static FileData GetRelativeFileData(string root, string filename)
        {
            FileData file = new FileData();
            // Example: root C:\app and file C:\app\cfg\a.json give cfg\a.json. Trimming the
            // leading separator lets both sides match.
            file.file = filename.Replace(root, "").TrimStart(Path.DirectorySeparatorChar);
            file.md5 = FileExtensions.GetMD5HashFromFile(filename);
            return file;
        }
        public static bool DirectoryCompare(this DirectoryInfo directoryInfo, string pathToCompare, out FileData[] fileData)
        {
            var excludedDirectories = new List<string> { "logs", "update", "backup" };

            var destinationInfo = new DirectoryInfo(pathToCompare);
            var destFiles = destinationInfo.GetFiles("*", SearchOption.AllDirectories);

            var filteredDestFiles = destFiles.Where(file => !excludedDirectories.Any(excludedDir => file.DirectoryName.Replace(pathToCompare, "").ToLower().Split(Path.DirectorySeparatorChar).Contains(excludedDir.ToLower())));

            var destFileData = filteredDestFiles.Select(file => GetRelativeFileData(pathToCompare, file.FullName));


            // Files under pathToCompare become the expected list, so fileData names the files
            // there that are missing from this directory or differ in content.
            return directoryInfo.DirectoryCompare(destFileData.ToArray(), out fileData);
        }
    }
    public class FileData
    {
        public string file = string.Empty;
        public string md5 = string.Empty;
    }
    public class FileDataComparer : IEqualityComparer<FileData>
    {
        public bool Equals(FileData x, FileData y)
        {
            // A null on either side, even on both sides, counts as unequal.
            if (x == null || y == null)
                return false;

            // Full paths make spellings such as a/./b and a/b compare equal; both relative paths
            // resolve against the same current directory.
            var file1 = Path.GetFullPath(x.file);
            var file2 = Path.GetFullPath(y.file);

            return file1 == file2 && x.md5.Equals(y.md5);
        }

        public int GetHashCode(FileData obj)
        {
            return (obj.file, obj.md5).GetHashCode();
        }
    }
    public static class FileExtensions
    {
        public static string GetMD5HashFromFile(string filename)
        {
            // A missing file gives null instead of an exception.
            if (!File.Exists(filename))
                return null;

            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    // Yields 32 lowercase hex characters with the dashes removed.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static FileData[] GetMD5HashFromFile(FileInfo[] files)
        {
            var list = new List<FileData>();

            using (MD5 md5 = MD5.Create())
            {
                foreach (var file in files)
                {
                    // Entries keep the full path, unlike GetRelativeFileData, and each file is
                    // hashed by the single-file overload.
                    list.Add(new FileData { file = file.FullName, md5 = GetMD5HashFromFile(file.FullName) });
                }
            }
            return list.ToArray();
        }
    }
}

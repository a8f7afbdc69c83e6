using System.Reflection;
using System.Runtime.Versioning;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.HostAccess
{
    /// <summary>
    /// Provides file system utility methods for permissions, path validation, and file operations.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// The logger is created lazily, and the declaring type is read by reflection so the static
        /// field needs no hard-coded type name.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The invalid-character sets are cached once because every validation call and every
        /// MakeValidFileName call scans them.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

        /// <summary>
        /// Gets the root folder by traversing up the directory tree.
        /// </summary>
        /// <param name="path">The starting path.</param>
        /// <returns>The root folder.</returns>
        /// <exception cref="Exception">Thrown when the root folder cannot be found.</exception>
        public static string GetRootFolder(string path)
        {
            // This bounds the walk so that a path whose parent never becomes empty cannot loop
            // forever. Fifty levels is far deeper than real trees.
            var maxDepth = 50;
            for (int i = 0; i < maxDepth; i++)
            {
                // GetDirectoryName returns null or empty once the path is a root such as "C:\" or
                // "/", so the last non-empty value is the root. For example, "/a/b/c" walks to
                // "/a/b", then "/a", then "/", and returns "/".
                var directoryName = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(directoryName))
                {
                    return path;
                }

                path = directoryName;
            }

            // The path in the message is the deepest ancestor reached, not the argument that was
            // passed in.
            throw new Exception($"could not calculate root folder for {path}. maxdepth of {maxDepth} exceeded");
        }

        /// <summary>
        /// Checks if a file path is valid.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>True if the path is valid; otherwise, false.</returns>
        public static bool IsFilePathValid(string path)
        {
            // An existing file is accepted at once and skips the syntax checks below.
            if (File.Exists(path))
            {
                return true;
            }

            try
            {
                // if the path is invalid an exception will be thrown
                _ = new FileInfo(path);
            }
            catch (Exception ex)
            {
                // A malformed path makes the FileInfo constructor throw, and that is reported as
                // false instead of being propagated.
                Log.Debug(ex, "Failed to get FileInfo for the path: {Path}", path);
                return false;
            }

            // GetDirectoryName can return null for a root path, and IndexOfAny then throws. The
            // catch below turns that into false.
            try
            {
                // check if the file name is valid
                if (Path.GetFileName(path).IndexOfAny(InvalidFileNameChars) >= 0)
                {
                    return false;
                }

                // check if the path is valid
                if (Path.GetDirectoryName(path).IndexOfAny(InvalidPathChars) >= 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to validate name and directory of the path: {Path}", path);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives access to a file for all users.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        public static void GiveEveryonePermission(string path)
        {
            if (!File.Exists(path))
            {
                // The file is created empty so that permissions can be applied to it. The handle
                // is disposed at once, so the file is not held open.
                File.Create(path).Dispose();
            }

            if (OperatingSystem.IsWindows())
            {
                var fileInfo = new FileInfo(path);
                var fileSecurity = fileInfo.GetAccessControl();
                // The rule grants Everyone (the World SID) full control. It is added to the
                // existing ACL and replaces nothing.
                fileSecurity.AddAccessRule(
                    new System.Security.AccessControl.FileSystemAccessRule(
                        new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                        System.Security.AccessControl.FileSystemRights.FullControl,
                        System.Security.AccessControl.InheritanceFlags.None,
                        System.Security.AccessControl.PropagationFlags.NoPropagateInherit | System.Security.AccessControl.PropagationFlags.InheritOnly,
                        System.Security.AccessControl.AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
            else
            {
                // The mode is 0666 (read and write for owner, group and others) with no execute
                // bit. The mode is replaced, not combined with the old one.
                var filePermissions = UnixFileMode.OtherWrite | UnixFileMode.OtherRead | UnixFileMode.GroupWrite | UnixFileMode.GroupRead | UnixFileMode.UserWrite | UnixFileMode.UserRead;
                File.SetUnixFileMode(path, filePermissions);
            }
        }

        /// <summary>
        /// Gives read, write and execute access to a directory and its contents for all users.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        public static void GiveEveryonePermissionToDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                // A missing directory is created first, so the permission change below always has
                // a target.
                Directory.CreateDirectory(path);
            }

            if (OperatingSystem.IsWindows())
            {
                var directoryInfo = new DirectoryInfo(path);
                var directorySecurity = directoryInfo.GetAccessControl();
                // Container and object inheritance pass the rule to new children.
                // NoPropagateInherit stops it one level below this directory.
                directorySecurity.AddAccessRule(
                    new System.Security.AccessControl.FileSystemAccessRule(
                        new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                        System.Security.AccessControl.FileSystemRights.FullControl,
                        System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                        System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                        System.Security.AccessControl.AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            else
            {
                // On Unix, chmod runs recursively as an external process, so files already inside
                // the directory get 777 too. The path is quoted so that spaces stay one argument.
                ShellExecute.ProcessAndReport("chmod", "-R 777 " + QuoteArgument(path));
            }
        }

        /// <summary>
        /// Gives read, write and execute access to a file for all users.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        [UnsupportedOSPlatform("windows")]
        public static void GiveEveryoneExecutePermission(string path)
        {
            // The mode is 0777. It touches only this one path and does not recurse.
            var filePermissions = UnixFileMode.OtherExecute | UnixFileMode.OtherWrite | UnixFileMode.OtherRead | UnixFileMode.GroupExecute | UnixFileMode.GroupWrite | UnixFileMode.GroupRead | UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead;
            File.SetUnixFileMode(path, filePermissions);
        }

        /// <summary>
        /// Sets the owner and group for a Unix file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="group">The group.</param>
        [UnsupportedOSPlatform("windows")]
        public static void SetUnixFileOwner(string path, string owner, string group)
        {
            // The owner and group are joined as "owner:group" and quoted as one argument. -R
            // applies the change to everything under a directory.
            ShellExecute.ProcessAndReport("chown", $"-R {QuoteArgument(owner + ":" + group)} {QuoteArgument(path)}");
        }

        /// <summary>
        /// Makes a valid file name by replacing invalid characters.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <returns>A valid file name.</returns>
        public static string MakeValidFileName(string name)
        {
            // Each invalid character is replaced one for one with '_', so the length stays the
            // same. For example, "a:b" becomes "a_b" on Windows.
            return new string(name.Select(c => Array.IndexOf(InvalidFileNameChars, c) >= 0 ? '_' : c).ToArray());
        }

        /// <summary>
        /// Creates a backup of a directory with a suffix.
        /// </summary>
        /// <param name="sourceDir">The source directory.</param>
        /// <param name="backupSuffix">The suffix for the backup directory.</param>
        /// <returns>The path to the backup directory.</returns>
        public static string BackupDirectory(string sourceDir, string backupSuffix = "_BACKUP")
        {
            if (!Directory.Exists(sourceDir))
            {
                throw new DirectoryNotFoundException("Source directory not found: " + sourceDir);
            }

            // The suffix is checked against invalid path characters, not file-name characters, so
            // a separator such as '/' passes this check.
            var invalidSubstrings = Path.GetInvalidPathChars().Select(x => x.ToString());
            if (string.IsNullOrWhiteSpace(backupSuffix) || invalidSubstrings.Any(backupSuffix.Contains))
            {
                throw new ArgumentException("backupSuffix is incorrect");
            }

            // Trailing directory separators are trimmed, so "/data/" becomes "/data_BACKUP" and
            // "C:\data\" becomes "C:\data_BACKUP" on Windows.
            var backupDir = sourceDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + backupSuffix;
            if (Directory.Exists(backupDir))
            {
                // Any older backup is deleted first, so files that no longer exist in the source
                // do not linger in the backup.
                Directory.Delete(backupDir, true);
            }

            CopyDirectoryContents(sourceDir, backupDir, true);
            return backupDir;
        }

        /// <summary>
        /// Restores a directory from a backup.
        /// </summary>
        /// <param name="backupDir">The backup directory.</param>
        /// <param name="destinationDir">The destination directory.</param>
        public static void RestoreDirectoryFromBackup(string backupDir, string destinationDir)
        {
            if (!Directory.Exists(backupDir))
            {
                throw new DirectoryNotFoundException("Backup directory not found: " + backupDir);
            }

            if (Directory.Exists(destinationDir))
            {
                // The destination is wiped before the copy, so the result matches the backup
                // exactly. If the copy fails partway, the destination is left incomplete.
                Directory.Delete(destinationDir, true);
            }

            CopyDirectoryContents(backupDir, destinationDir, true);
        }

        /// <summary>
        /// Copies the contents of a directory to another directory.
        /// </summary>
        /// <param name="sourceDir">The source directory.</param>
        /// <param name="destinationDir">The destination directory.</param>
        /// <param name="recursive">Whether to copy recursively.</param>
        /// <param name="predicate">An optional filter for files.</param>
        public static void CopyDirectoryContents(string sourceDir, string destinationDir, bool recursive, Func<string, bool> predicate = null!)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
            }

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                var targetFilePath = Path.Combine(destinationDir, file.Name);
                // The predicate receives the target path, not the source path. When no predicate
                // is given, every file is copied and existing files are overwritten.
                if (predicate == null || predicate(targetFilePath))
                {
                    file.CopyTo(targetFilePath, true);
                }
            }

            if (recursive)
            {
                // If recursive and copying subdirectories, recursively call this method
                foreach (DirectoryInfo subDir in dirs)
                {
                    var newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    // The predicate is passed down, so the same filter applies at every depth.
                    CopyDirectoryContents(subDir.FullName, newDestinationDir, true, predicate);
                }
            }
        }

        /// <summary>
        /// Copies the contents of a directory to another directory, skipping files that already exist.
        /// </summary>
        /// <param name="sourceDir">The source directory.</param>
        /// <param name="destinationDir">The destination directory.</param>
        /// <param name="recursive">Whether to copy recursively.</param>
        public static void CopyDirectoryContentsSkipIfExist(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
            }

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory, not overwriting existing files
            foreach (FileInfo file in dir.GetFiles())
            {
                var targetFilePath = Path.Combine(destinationDir, file.Name);
                // Existing destination files are kept. The check and the copy are separate steps,
                // so a file that appears between them makes CopyTo throw.
                if (!File.Exists(targetFilePath))
                {
                    file.CopyTo(targetFilePath, false);
                }
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    var newDestinationDir = Path.Combine(destinationDir, subDir.Name);

                    // A subdirectory that already exists at the destination is merged into, so only
                    // files that already exist inside it are skipped.
                    CopyDirectoryContentsSkipIfExist(subDir.FullName, newDestinationDir, true);
                }
            }
        }

        /// <summary>
        /// Moves the contents of a directory to another directory unsafely (overwrites files).
        /// </summary>
        /// <param name="sourceDir">The source directory.</param>
        /// <param name="destinationDir">The destination directory.</param>
        /// <param name="recursive">Whether to move recursively.</param>
        /// <param name="predicate">An optional filter for files.</param>
        public static void MoveDirectoryContentsUnsafe(string sourceDir, string destinationDir, bool recursive, Func<string, bool> predicate = null!)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
            }

            // Cache directories before we start moving
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and move to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                var targetFilePath = Path.Combine(destinationDir, file.Name);
                if (predicate == null || predicate(targetFilePath))
                {
                    // The move overwrites existing targets. Files the predicate rejects stay in
                    // the source, and source directories are never deleted, even when empty.
                    file.MoveTo(targetFilePath, true);
                }
            }

            if (recursive)
            {
                // If recursive and moving subdirectories, recursively call this method
                foreach (DirectoryInfo subDir in dirs)
                {
                    var newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    MoveDirectoryContentsUnsafe(subDir.FullName, newDestinationDir, true, predicate);
                }
            }
        }

        /// <summary>
        /// Gets the free space on the drive of a given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="driveName">Outputs the drive name.</param>
        /// <returns>The free space in megabytes.</returns>
        public static double GetLocalFreeSpaceMb(string path, out string driveName)
        {
            // The drive is the mounted drive with the longest Name that contains the path, ignoring
            // case. If no mounted drive contains the path, the method returns 0 and an empty name
            // rather than throwing.
            var drive = DriveInfo.GetDrives()
                .Where(x => path != null && IsPathOnDrive(path, x.Name))
                .OrderByDescending(x => x.Name.Length)
                .FirstOrDefault();
            if (drive != null)
            {
                driveName = drive.Name;
                return drive.TotalFreeSpace.BytesToMegabytes();
            }

            driveName = string.Empty;
            return 0;
        }

        private static bool IsPathOnDrive(string path, string driveName)
        {
            var normalized = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var prefix = Path.EndsInDirectorySeparator(driveName) ? driveName : driveName + Path.DirectorySeparatorChar;
            return string.Equals(normalized, driveName, StringComparison.OrdinalIgnoreCase)
                || normalized.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the size of a folder in megabytes.
        /// </summary>
        /// <param name="path">The folder path.</param>
        /// <returns>The folder size in megabytes.</returns>
        public static double GetFolderSizeMb(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return 0;
            }

            // This sums every file recursively. A file deleted during enumeration makes the
            // FileInfo.Length call throw.
            return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length).BytesToMegabytes();
        }

        /// <summary>
        /// Wraps a value in double quotes so it is passed as a single command line argument.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <returns>The quoted argument.</returns>
        internal static string QuoteArgument(string value)
        {
            // Embedded double quotes are escaped with a backslash so the value stays one argument.
            // A null value yields the empty argument "".
            return "\"" + value?.Replace("\"", "\\\"") + "\"";
        }
    }
}

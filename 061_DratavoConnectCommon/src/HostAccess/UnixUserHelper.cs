using System.Runtime.Versioning;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.HostAccess
{
    /// <summary>
    /// Provides helper methods for managing Unix users and the PAInstaller.
    /// </summary>
    [UnsupportedOSPlatform("windows")]
    public static class UnixUserHelper
    {
        /// <summary>
        /// typeof is used here because the attribute-marked static class is known at compile time.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(typeof(UnixUserHelper));

        /// <summary>
        /// Checks if a Unix user exists.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>True if the user exists; otherwise, false.</returns>
        public static bool DoesUserExist(string username)
        {
            // https://man7.org/linux/man-pages/man1/id.1.html
            // 0 - success / user exists
            // 1 - invalid usage
            // 2 - invalid user / user does not exist
            return ShellExecute.ProcessAndReport("id", FileSystem.QuoteArgument(username)).Item1 == 0;
        }

        /// <summary>
        /// Adds a Unix user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="home">The home directory.</param>
        /// <returns>True if the user was added successfully; otherwise, false.</returns>
        public static bool AddUser(string username, string home)
        {
            // https://manpages.ubuntu.com/manpages/bionic/man8/useradd.8.html
            return ShellExecute.ProcessAndReport("useradd", $"-d {FileSystem.QuoteArgument(home)} {FileSystem.QuoteArgument(username)}").Item1 == 0;
        }

        /// <summary>
        /// Permits a group to run the installer. Members of the group will then be able to run systemd-run via sudo without requiring a password.
        /// </summary>
        /// <param name="group">The group name.</param>
        /// <returns>True if the permission was set successfully; otherwise, false.</returns>
        public static bool PermitGroupToRunInstaller(string group)
        {
            try
            {
                var sudoPolicyDir = "/etc/sudoers.d";
                if (!Directory.Exists(sudoPolicyDir))
                {
                    Directory.CreateDirectory(sudoPolicyDir);
                }

                // The policy file is named after the group. Sudo includes only files in this
                // directory, so the entry takes effect without editing the main sudoers file.
                var sudoPolicyFile = Path.Combine(sudoPolicyDir, group);
                // The entry lets the group run only /usr/bin/systemd-run, as any user and without
                // a password. The leading '%' marks a group, not a user.
                var entry = $"%{group} ALL=(ALL) NOPASSWD:/usr/bin/systemd-run";
                // The append is skipped if the line is already present, so repeated calls leave
                // one entry.
                if (!FileEditing.TryAppendLinesIfNotExist(sudoPolicyFile, new HashSet<string> { entry }))
                {
                    return false;
                }

                // The mode is set to 0440, read-only for owner and group. It runs on every
                // successful call, including when the line already existed.
                var fileMode = UnixFileMode.GroupRead | UnixFileMode.UserRead;
                File.SetUnixFileMode(sudoPolicyFile, fileMode);
                Log.Debug("Set file mode of {File} to {Mode}", sudoPolicyFile, fileMode);

                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including lack of root rights, is logged and reported as false
                // instead of thrown.
                Log.Error(ex, "Failed to add permission to run installer for group {Group}", group);
                return false;
            }
        }
    }
}

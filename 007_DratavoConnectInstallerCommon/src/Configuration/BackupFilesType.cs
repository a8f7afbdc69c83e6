namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <summary>
    /// Enum to represent type of the backup files.
    /// </summary>
    internal enum BackupFilesType
    {
        /// <summary>Backup Program Files version folder from Program Files.</summary>
        ProgramFiles,

        /// <summary>Backup Program Data version folder from ProgramData.</summary>
        ProgramData
    }
}

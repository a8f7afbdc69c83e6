namespace Dratavo.IoT.Installer.Common;

public static class InstallModeExtensions
{
    /// <summary>
    /// Checks if is is an update mode
    /// </summary>
    /// <param name="installMode"></param>
    /// <returns></returns>
    public static bool IsUpdate(this InstallMode installMode)
    {
        // Both the configuration update and the version update count as updates; ChangeDbConnStr
        // does not, even though its short title is also Update.
        return installMode == InstallMode.UpdateConfig || installMode == InstallMode.UpdateVersion;
    }

    /// <summary>
    /// Returns the proper display name depending on installation mode that is currently set
    /// </summary>
    /// <returns></returns>
    public static string NiceName(this InstallMode installMode)
    {
        // Modes without a case fall back to the enum member name, so a newly added mode still gets
        // a label without a change here.
        return installMode switch
        {
            InstallMode.Install => "Installation",
            InstallMode.Uninstall => "Uninstallation",
            InstallMode.UpdateConfig => "Configuration update",
            InstallMode.UpdateVersion => "Version update",
            InstallMode.FailoverInstall => "Failover installation",
            InstallMode.FailoverSynchronize => "Failover configuration synchronization",
            InstallMode.ChangeDbConnStr => "Changing of a SQL server connection settings",
            InstallMode.CreateBackup => "Backing up current installation",
            InstallMode.UpdateBackup => "Append to an existing backup",
            InstallMode.RestoreBackup => "Restore backup",
            _ => installMode.ToString(),
        };
    }

    /// <summary>
    /// The shortened version of the nice name above for the title bar
    /// </summary>
    /// <returns></returns>
    public static string ShortTitleName(this InstallMode installMode)
    {
        return installMode switch
        {
            InstallMode.FailoverInstall => "Install",
            InstallMode.FailoverSynchronize => "Sync",
            InstallMode.UpdateConfig or InstallMode.UpdateVersion or InstallMode.ChangeDbConnStr => "Update",
            InstallMode.CreateBackup or InstallMode.UpdateBackup => "Backup",
            InstallMode.RestoreBackup => "Restore",
            _ => installMode.ToString(),
        };
    }

    public static bool IsFailoverRelatedUsecase(this InstallMode installMode) => installMode is InstallMode.FailoverInstall or InstallMode.FailoverSynchronize;

    /// <summary>
    /// Every mode except Uninstall checks free disk space, including the backup and restore modes.
    /// </summary>
    public static bool IsRequireSpaceChecking(this InstallMode installMode) => installMode is not InstallMode.Uninstall;

    public static bool IsShowBrowserLinkAtFinish(this InstallMode installMode)
    {
        // The browser link is shown only after Install, UpdateConfig, UpdateVersion,
        // ChangeDbConnStr and any mode not listed here.
        return installMode switch
        {
            InstallMode.Uninstall or
            InstallMode.FailoverInstall or
            InstallMode.FailoverSynchronize or
            InstallMode.CreateBackup or
            InstallMode.UpdateBackup or
            InstallMode.RestoreBackup => false,

            _ => true,
        };
    }

    /// <summary>
    /// Flag the InstanceHostName originally from the backup or previous from config over,
    /// this is used only during an update or restore, and not during install 
    /// The default value of InstanceHostName is not the actual value of the mc/instanceHostName but it is 
    /// something like "MC-server1", this value is being used at MC Cluster later were we do not ask the 
    /// user to set the Host Name for the each node but we will assume that they are mc1 and mc2 respectively
    /// and for that to happen no matter their value, for the update or restore scenarios, need to be replaced 
    /// with the original values
    /// </summary>
    public static bool IsPopulateInstanceHostName(this InstallMode installMode) =>
        installMode is InstallMode.UpdateVersion or InstallMode.UpdateConfig or InstallMode.RestoreBackup;
    
    /// <summary>
    /// Unlike IsPopulateInstanceHostName, this also covers both failover modes, so the cluster host
    /// name is taken over during a failover install or sync while the instance host name is not.
    /// </summary>
    public static bool ShouldPopulateClusterHostName(this InstallMode installMode) =>
        installMode is
            InstallMode.UpdateVersion or
            InstallMode.FailoverInstall or
            InstallMode.FailoverSynchronize or
            InstallMode.UpdateConfig or
            InstallMode.RestoreBackup;
    
}

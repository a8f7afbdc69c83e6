namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// The notification type id.
    /// </summary>
    public enum NotificationTypeId
    {
        /// <summary>
        /// The notification for the information.
        /// </summary>
        Information = 0,

        /// <summary>
        /// The notification for the rollback start in case of installation failed.
        /// </summary>
        RollbackStarted = 1,

        /// <summary>
        /// The notification for the rollback failed.
        /// </summary>
        RollbackFailed = 2,
    }
}

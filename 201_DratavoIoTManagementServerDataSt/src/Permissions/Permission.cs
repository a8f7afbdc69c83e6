namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Class to store IOT-Server permissions.
    /// </summary>
    public class Permission : IDatabaseEntity
    {
        /// <summary>
        /// type of permission
        /// </summary>
        public PermissionTypes PermissionType { get; set; }

        /// <summary>
        /// Database Id
        /// </summary>
        public int             Id             { get; set; }
    }
}

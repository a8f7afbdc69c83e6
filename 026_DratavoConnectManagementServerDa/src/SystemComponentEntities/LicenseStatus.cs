namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Implicit values; Valid is zero.
    /// </summary>
    public enum LicenseStatus
    {
        Valid,
        Blocked,
        Expired,
    }
}

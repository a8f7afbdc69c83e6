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
        // Other names the management server uses for the valid state; same value, so a stored Valid licence passes their checks.
        Enabled = Valid,
        Active = Valid,
        Ok = Valid,
    }
}

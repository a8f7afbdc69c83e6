namespace Dratavo.IoT.ManagementServer.Services.Database.Helpers;

/// <summary>
/// Specifies the access level to device groups for a user role.
/// </summary>
public enum AccessToDeviceGroups
{
    /// <summary>
    /// The user has access to all device groups, including all subgroups.
    /// </summary>
    FullAccess,

    /// <summary>
    /// The user has access to all device groups, but only to the subgroups of the root groups explicitly linked to the user role.
    /// </summary>
    AllDeviceGroups,

    /// <summary>
    /// The user has mixed access, meaning some device groups are fully accessible, while others are accessible on a per-root-group and per-user-role basis.
    /// </summary>
    Mixed,

    /// <summary>
    /// The user has limited access, meaning they are restricted to only specific device groups linked to the user role.
    /// </summary>
    Limited
}

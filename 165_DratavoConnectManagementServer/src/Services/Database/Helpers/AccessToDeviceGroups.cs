namespace Dratavo.Connect.ManagementServer.Services.Database.Helpers;

/// <summary>
/// Defines how device groups are related to the user/roles
/// </summary>
public enum AccessToDeviceGroups
{

    /// <summary>
    /// The user/role has full access, including to the to root device group
    /// </summary>
    FullAccess,

    /// <summary>
    /// The user/roles has access to all device groups, except the root
    /// </summary>
    AllDeviceGroups,

    /// <summary>
    /// The user has a mix of full access and limited access roles
    /// </summary>
    Mixed,

    /// <summary>
    /// The user/roles has access to at least one device group, but does not have access to all device groups
    /// </summary>
    Limited
}

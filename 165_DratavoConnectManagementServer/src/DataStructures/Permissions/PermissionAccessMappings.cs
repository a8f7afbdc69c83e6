/*
 * A read-only value that holds a dictionary from permission types to function-permission flags,
 * plus two group-specific flags. Deconstruct hands back the dictionary, the action flag and the
 * device-type flag, in that order.
 */
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions;

/// <summary>
///     Represents a permission's mapping over functions/entities in the rest api.
/// </summary>
public readonly struct PermissionAccessMappings(
    Dictionary<PermissionTypes, FunctionPermissions> accessMappings,
    bool groupSpecificActionPermissions,
    bool groupSpecificDevTypePermissions)
{
    /// <summary>
    /// Because this field holds a reference, every copy of the struct shares the same dictionary,
    /// and changes made through one copy are seen by all of them.
    /// </summary>
    public readonly Dictionary<PermissionTypes, FunctionPermissions> AccessMappings = accessMappings;

    public readonly bool GroupSpecificActionPermissions = groupSpecificActionPermissions;
    public readonly bool GroupSpecificDevTypePermissions = groupSpecificDevTypePermissions;

    public void Deconstruct(out Dictionary<PermissionTypes, FunctionPermissions> accessMappings,
        out bool accessToAllActionsInAllGroups, out bool accessToAllTypesInAllGroups)
    {
        accessMappings = AccessMappings;
        accessToAllActionsInAllGroups = GroupSpecificActionPermissions;
        accessToAllTypesInAllGroups = GroupSpecificDevTypePermissions;
    }
}

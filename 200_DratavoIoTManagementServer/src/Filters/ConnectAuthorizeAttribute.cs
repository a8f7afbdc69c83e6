/*
 * Turns permission requirements given on a controller or action into the constructor arguments of
 * ConnectAuthorizeFilter, which TypeFilterAttribute creates with those arguments wherever the
 * attribute is applied. Every constructor passes the same three values through SetArguments: a
 * list of permission and access pairs, a flag for "no specific permission needed", and a
 * SPECIALACCESS value. How the filter weighs these values against the caller is decided inside the
 * filter itself.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Mediator.CommandsAndQueries;
using Dratavo.IoT.ManagementServer.Mediator.Security;
using System.Security.Claims;

namespace Dratavo.IoT.ManagementServer.Filters;

public class ConnectAuthorizeAttribute : TypeFilterAttribute
{
    public ConnectAuthorizeAttribute(PermissionTypes permission, FunctionPermissions access) : base(typeof(ConnectAuthorizeFilter))
    {
        var permissionAccesses = new[] { new PermissionAccesse(permission, access) };
        // The list has one pair, the flag is false, and no special access is set.
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    public ConnectAuthorizeAttribute(PermissionTypes permission, FunctionPermissions access, PermissionTypes alternativePermission, FunctionPermissions alternativeAccess) : base(typeof(ConnectAuthorizeFilter))
    {
        // The list has two entries, kept in the order they were given.
        var permissionAccesses = new[] { new PermissionAccesse(permission, access), new PermissionAccesse(alternativePermission, alternativeAccess) };
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    public ConnectAuthorizeAttribute() : base(typeof(ConnectAuthorizeFilter))
    {
        // This is the only constructor that sets the flag to true, and it passes an empty list.
        SetArguments(Array.Empty<PermissionAccesse>(), true, SPECIALACCESS.NONE);
    }

    public ConnectAuthorizeAttribute(SPECIALACCESS specialAccess) : base(typeof(ConnectAuthorizeFilter))
    {
        // The list is empty and the flag is false, so specialAccess carries the whole requirement.
        SetArguments(Array.Empty<PermissionAccesse>(), false, specialAccess);
    }

    public ConnectAuthorizeAttribute(PermissionTypes[] anyPermissions, FunctionPermissions access) : base(typeof(ConnectAuthorizeFilter))
    {
        // Each permission is paired with the same access, so {A, B} with Read gives (A, Read) and
        // (B, Read); an empty array gives an empty list.
        var permissionAccesses = anyPermissions.Select(p => new PermissionAccesse(p, access)).ToArray();
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    private void SetArguments(PermissionAccesse[] permissionAccesses, bool noSpecificPermissionNeeded, SPECIALACCESS specialAccess)
    {
        // These values must fit the parameters of ConnectAuthorizeFilter's constructor, because
        // TypeFilterAttribute supplies them when it creates the filter.
        Arguments = new object[] { permissionAccesses, noSpecificPermissionNeeded, specialAccess };
    }
}

/// <summary>
/// An immutable pair of a permission type and the access level required for it.
/// </summary>
public class PermissionAccesse
{
    public PermissionTypes PermissionType { get; }
    public FunctionPermissions Access { get; }

    public PermissionAccesse(PermissionTypes permission, FunctionPermissions access)
    {
        PermissionType = permission;
        Access = access;
    }
}

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Extended Group attributes returned alongside standard SCIM Group.
/// Contains connection metadata and role assignments.
/// </summary>
public class GroupExt
{
    /// <summary>
    /// URN under which these attributes sit in a group record, separate from the standard SCIM
    /// Group schema.
    /// </summary>
    public static readonly string Schema = "urn:scim:schemas:extension:connect:2.0:Group";

    public string? connectionName;
    public string? connectionType;
    /// <summary>
    /// Null when no roles are present; each entry pairs a value with its display label.
    /// </summary>
    public List<RoleSub>? roles;
}

/// <summary>
/// Role assignment of a group.
/// </summary>
public class RoleSub
{
    public string? value;
    public string? display;
}

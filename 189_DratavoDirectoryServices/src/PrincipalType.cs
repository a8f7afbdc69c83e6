namespace Dratavo.DirectoryServices;

/// <summary>
/// The kind of directory principal; User is 0 and Group is 1.
/// </summary>
public enum PrincipalType
{
    User,        // Represents a user account
    Group        // Represents a group
}

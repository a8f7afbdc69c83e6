using System;
using System.Collections.Generic;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.Directories.Schema;

namespace Dratavo.Connect.Directories;

/// <summary>
/// Defines the interface for the Directory Service Context that provides access to directory operations and schema.
/// </summary>
/// <remarks>
/// This interface serves as a wrapper around the DirectoryEntry class, offering a consistent API for various
/// directory services including Active Directory and LDAP directories. It abstracts platform-specific differences
/// between .NET Framework and .NET implementations.
/// </remarks>
public interface IDirectoryServiceContext : IDisposable
{
    /// <summary>
    /// Gets the directory schema which defines the structure and attributes of principals (users and groups) in the directory.
    /// </summary>
    Schema.Schema Schema { get; }

    /// <summary>
    /// Authenticates a user against the directory using the provided credentials.
    /// </summary>
    /// <param name="userName">The username to authenticate.</param>
    /// <param name="password">The password for authentication.</param>
    /// <returns>A UserPrincipal instance if authentication succeeds.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the authentication fails.</exception>
    /// <exception cref="System.Security.Authentication.InvalidCredentialException">Thrown when the provided credentials are invalid.</exception>
    UserPrincipal Authenticate(string userName, string password);

    /// <summary>
    /// Retrieves a group from the directory using its security identifier (SID).
    /// </summary>
    /// <param name="sid">The string representation of the security identifier.</param>
    /// <returns>A GroupPrincipal instance representing the directory group.</returns>
    /// <exception cref="ArgumentException">Thrown when the sid parameter is null, empty, or invalid.</exception>
    /// <exception cref="InvalidOperationException">Thrown when the group cannot be found.</exception> 
    GroupPrincipal? GetGroupBySid(string sid);

    /// <summary>
    /// Retrieves all groups that a specified user or group is a member of.
    /// </summary>
    /// <param name="principal">The principal (user or group) to retrieve group memberships for.</param>
    /// <param name="bypassCache"> Whether to bypass cache or not. <c>true</c> value is reserved for very specific cases
    /// where groups need to be completely up-to-date and cannot tolerate latency. Otherwise this should always be false.
    /// </param>
    /// <returns>A collection of GroupPrincipal instances representing the principal's group memberships.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the principal parameter is null.</exception>
    List<GroupPrincipal>? GetPrincipalGroups(PrincipalBase principal, bool bypassCache = false);

    /// <summary>
    /// Retrieves a user from the directory using their security identifier (SID).
    /// </summary>
    /// <param name="sid">The string representation of the security identifier.</param>
    /// <returns>A UserPrincipal instance representing the directory user.</returns>
    /// <exception cref="ArgumentException">Thrown when the sid parameter is null, empty, or invalid.</exception>
    /// <exception cref="InvalidOperationException">Thrown when the user cannot be found.</exception>
    UserPrincipal? GetUserBySid(string sid);

    /// <summary>
    /// Retrieves users that belong to a specific group in the directory.
    /// </summary>
    /// <param name="sid">The security identifier of the group.</param>
    /// <returns>An enumerable collection of UserPrincipal instances for users whose primary group matches the specified SID.</returns>
    /// <exception cref="ArgumentException">Thrown when the sid parameter is null, empty, or invalid.</exception>
    List<UserPrincipal> SearchUsersByGroupSid(string sid);

    /// <summary>
    /// Searches for groups in the directory that match the specified expression.
    /// </summary>
    /// <param name="expression">The search expression to match against group names or other searchable attributes.</param>
    /// <returns>An enumerable collection of GroupPrincipal instances that match the search criteria.</returns>
    /// <exception cref="ArgumentException">Thrown when the expression parameter is null or empty.</exception>
    List<GroupPrincipal> SearchGroups(string expression);

    /// <summary>
    /// Searches for users in the directory that match the specified expression.
    /// </summary>
    /// <param name="expression">The search expression to match against user names or other searchable attributes.</param>
    /// <returns>An enumerable collection of UserPrincipal instances that match the search criteria.</returns>
    /// <exception cref="ArgumentException">Thrown when the expression parameter is null or empty.</exception>
    List<UserPrincipal> SearchUsers(string expression);
}

using System.Collections.Generic;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices;

/// <summary>
///     The directory context handles the access to the directory server.
/// </summary>
public interface IDirectoryServiceContext : IDisposable
{
    /// <summary>
    /// Gets the schema used for directory service context.
    /// </summary>
    Schema Schema { get; }

    /// <summary>
    ///     Gets the default directory schema.
    /// </summary>
    /// <returns>A schema using the default intializer for the current provider.</returns>
    Schema GetDefaultSchema();

    /// <summary>
    ///     Authenticates the specified user name.
    /// </summary>
    /// <param name="userName">The user name which will be like username or domain\username or username@domain.com.</param>
    /// <param name="password">The password.</param>
    /// <returns>User principal object.</returns>
    UserPrincipal Authenticate(string userName, string password);

    /// <summary>
    /// Authenticates the SSO user name.
    /// </summary>
    /// <param name="userName">The user name which will be like username or domain\username or username@domain.com.</param>
    /// <param name="password">The password.</param>
    /// <returns>Principal attribute collection.</returns>
    PrincipalAttributeCollection AuthenticateSsoUser(string userName, string password);

    /// <summary>
    ///     Changes the password.
    /// </summary>
    /// <param name="userDistinguishedName">The user distinguished name.</param>
    /// <param name="oldPassword">The old password that will be verified</param>
    /// <param name="newPassword">The new password.</param>
    void ChangePassword(string userDistinguishedName, string oldPassword, string newPassword);
    /// <summary>
    ///     Gets the user by login name.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns>
    ///     UserPrincipal object with specific login name.
    ///     If the user is not found it will return null.
    /// </returns>
    UserPrincipal GetUser(string userName);

    /// <summary>
    ///     Gets the user by distinguished name.
    /// </summary>
    /// <param name="distinguishedName">Name of the Distinguished.</param>
    /// <returns>
    ///     It will return the specific UserPrincipal object if found; otherwise null.
    /// </returns>
    UserPrincipal GetUserByDN(string distinguishedName);

    /// <summary>
    ///     Gets the user by account name.
    /// </summary>
    /// <param name="accountName">Name of the SAM account.</param>
    /// <returns>
    ///     The user principal if found; otherwise null.
    /// </returns>
    UserPrincipal GetUserByAccountName(string accountName);

    /// <summary>
    ///     Gets the user by user principal name.
    /// </summary>
    /// <param name="userPrincipalName">Name of the user principal.</param>
    /// <returns>
    ///     The user principal if found; otherwise null
    /// </returns>
    UserPrincipal GetUserByPrincipalName(string userPrincipalName);

    /// <summary>
    ///     Gets the user by SID identifier.
    /// </summary>
    /// <param name="sid">The identifier.</param>
    /// <returns>
    ///     The user principal if found; otherwise null.
    /// </returns>
    UserPrincipal GetUserBySid(string sid);

    /// <summary>
    ///     Gets the group by SID identifier.
    /// </summary>
    /// <param name="sid">The SID identifier.</param>
    /// <returns>
    ///     The group principal if found; otherwise null.
    /// </returns>
    GroupPrincipal GetGroupBySid(string sid);

    /// <summary>
    ///     Gets the principal groups.
    /// </summary>
    /// <param name="principal">The principal.</param>
    /// <returns>
    ///     The nested group collection.
    /// </returns>
    List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool requiredNestedGroups = true);

    /// <summary>
    ///     Gets the SIDs of the principal groups.
    /// </summary>
    /// <param name="principal">The principal.</param>
    /// <returns>
    ///     The group SID collection.
    /// </returns>
    List<string> GetPrincipalGroupsSids(PrincipalBase principal);

    /// <summary>
    ///     Search directory for user whose account name, first name, last name or email
    ///     matches the expression.
    /// </summary>
    /// <param name="expression">
    ///     Expression to search for.  This string can contain the wildcards * and [ ] to
    ///     allow more advanced search using LIKE (SQL) expressions.
    /// </param>
    /// <returns>Users that match search expression</returns>
    List<UserPrincipal> SearchUsers(string expression);

    /// <summary>
    /// Searches the users by DN.
    /// </summary>
    /// <param name="distinguishedName">The distinguished name.</param>
    /// <returns>It will return the specific UserPrincipal object if found; otherwise null.</returns>
    List<UserPrincipal> SearchUsersByDN(string distinguishedName);

    /// <summary>
    ///     Search directory for group whose name, or email matches the expression.
    /// </summary>
    /// <param name="expression">
    ///     Expression to search for.  This string can contain the wildcards * and [ ] to
    ///     allow more advanced search using LIKE (SQL) expressions.
    /// </param>
    /// <returns>Groups that match search expression</returns>
    List<GroupPrincipal> SearchGroups(string expression);

    /// <summary>
    ///     Gets the direct member of a group by its sid.
    /// </summary>
    /// <param name="groupSid">Sid of the group to get its user.</param>
    /// <returns>
    ///     List of group's users.
    /// </returns>
    List<UserPrincipal> GetGroupUsers(string groupSid);

    /// <summary>
    ///     Get the value of extended LDAP objects.
    /// </summary>
    /// <param name="filter">The filter/search to impose.</param>
    /// <param name="properties">List of desired attributes, as defined by LDAP.</param>
    /// <returns>
    ///     Custom object with name, value pair.
    /// </returns>
    Dictionary<string, string> GetLdapObjectProperties(string filter, string[] properties);

    /// <summary>
    ///     Uploads the certificate for user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="certificateContent">Content of the certificate.</param>
    void AddCertificate(string userName, byte[] certificateContent);

    /// <summary>
    ///     Updates the device compliancy.
    /// </summary>
    /// <param name="deviceId">Unique identifier.</param>
    /// <param name="isManaged">If device is managed along with device ID.</param>
    /// <param name="isCompliant">If device is in compliant state.</param>
    /// <returns>
    ///     If true: sucessfully updated.
    /// </returns>
    bool UpdateDeviceCompliancy(string deviceId, bool isManaged, bool isCompliant);

    /// <summary>
    ///     Gets the sso user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns>
    ///     UserPrincipal object with specific login name.
    ///     If the user is not found it will return null.
    /// </returns>
    UserPrincipal GetSsoUser(string userName);

    /// <summary>
    /// Gets the principal attribute collection.
    /// </summary>
    /// <param name="username">The Username.</param>
    /// <param name="attributeNames">Collection of Attribute Names.</param>
    /// <returns>PrincipalAttributeCollection.</returns>
    PrincipalAttributeCollection GetPrincipalAttributeCollection(string username, string[] attributeNames);

    /// <summary>
    ///     Retrieves a collection of SIDs associated with disabled users.
    /// </summary>
    /// <returns>A list of SIDs for disabled users.</returns>
    List<string> GetDisabledUsersSids();

    /// <summary>
    /// Searches for users in batches, filtering results based on provided SIDs and their values.
    /// </summary>
    /// <param name="users">The list of SIDs along with values to search for.</param>
    /// <returns>A list of <see cref="UserPrincipal" /> objects representing the matched users.</returns>
    List<UserPrincipal> SearchBatchOfUsers(List<string> users);

    /// <summary>
    /// Searches for groups in batches, filtering results based on provided SIDs.
    /// </summary>
    /// <param name="groups">The list of SIDs to search for.</param>
    /// <returns>A list of <see cref="GroupPrincipal" /> objects representing the matched groups.</returns>
    List<GroupPrincipal> SearchBatchOfGroups(List<string> groups);
}

using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents a group principal.
    /// </summary>
    [SuppressMessage("Simplification", "RCS1197:Optimize StringBuilder.Append/AppendLine call.", Justification = "<Pending>")]
    public sealed class GroupPrincipal : PrincipalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPrincipal"/> class.
        /// </summary>
        /// <param name="sid">The SID of the principal.</param>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress)
            : base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPrincipal"/> class.
        /// </summary>
        /// <param name="sid">The security identifier of the principal.</param>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        /// <param name="guid">The GUID for the principal.</param>
        public GroupPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string guid)
            : base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty, guid)
        {
        }
    }
}

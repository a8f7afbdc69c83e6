using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Represents a session sessionIndex issued by an external IdP (e.g. Azure AD) for a user.
    /// Multiple concurrent sessions are supported via multiple rows per user.
    /// </summary>
    public class SecurityUserIdpSessionIndex : IDatabaseEntity
    {
        public int Id { get; set; }
        public int SecurityUserId { get; set; }
        public string IdpSessionIndex { get; set; } = null!;
        public string Issuer { get; set; } = null!;
        public DateTimeOffset CreatedAt { get; set; }

        public virtual SecurityUser SecurityUser { get; set; } = null!;
    }
}

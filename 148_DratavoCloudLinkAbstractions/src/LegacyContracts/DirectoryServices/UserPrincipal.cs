namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents an Active Directory user object.
    /// </summary>
    [DataContract]
    public class UserPrincipal : PrincipalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPrincipal"/> class.
        /// </summary>
        public UserPrincipal()
            : base()
        { }
    }
}

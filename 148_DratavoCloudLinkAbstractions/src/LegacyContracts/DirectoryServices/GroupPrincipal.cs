namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents an Active Directory group object.
    /// </summary>
    [DataContract]
    public class GroupPrincipal : PrincipalBase 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPrincipal"/> class.
        /// </summary>
        public GroupPrincipal()
            : base()
        { }
    }
}

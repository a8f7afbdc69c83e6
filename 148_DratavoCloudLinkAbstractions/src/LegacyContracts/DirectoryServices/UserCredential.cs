namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The account used to bind to a directory. The password travels in its unreadable (Base64)
    /// form.
    /// </summary>
    [DataContract]
    public class UserCredential
    {
        /// <summary>
        /// Gets or sets the account name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the password, in its unreadable form.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
}

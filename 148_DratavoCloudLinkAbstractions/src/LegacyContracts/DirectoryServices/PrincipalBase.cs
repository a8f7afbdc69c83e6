namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A base class that defines the common membership properties between users and groups.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UserPrincipal))]
    [KnownType(typeof(GroupPrincipal))]
    public abstract class PrincipalBase
    {
        /// <summary>
        /// Both dictionaries start empty, so new principals never hold null maps. A deserializer
        /// that bypasses constructors can still leave them null.
        /// </summary>
        protected PrincipalBase() 
        { 
            // Values set in CustomAttributes are kept per attribute name.
            this.CustomAttributes = new Dictionary<string, string>();
            // Holds additional details keyed by name, for example for logging.
            this.ExtraInformation = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the SID.
        /// </summary>
        [DataMember]
        public string Sid { get; set; }

        /// <summary>
        /// Gets or sets the primary group id.
        /// </summary>
        [DataMember]
        public string PrimaryGroupId { get; set; }

        /// <summary>
        /// Gets or sets the distinguished name.
        /// </summary>
        [DataMember]
        public string DistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets the account name.
        /// </summary>
        [DataMember]
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the DisplayName (common name).
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the e mail address.
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        [DataMember]
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets an <see cref="IDictionary"/> of any <see cref="PrincipalAttributes.CustomAttributeNames"/> and their corresponding values.
        /// </summary>
        [DataMember]
        public IDictionary<string, string> CustomAttributes { get; set; }

        /// <summary>
        /// Gets or sets the extra information that is embedded in this object related to logs/ etc
        /// </summary>
        [DataMember]
        public IDictionary<string, string> ExtraInformation { get; set; }
    }
}

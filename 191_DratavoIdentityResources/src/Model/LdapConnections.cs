using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Only the two public constructors validate input; the protected constructor leaves every
    /// property at its default.
    /// </summary>
    public class LdapConnections
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="LdapConnections"/> class.
        /// </summary>
        protected LdapConnections()
        {
        }
        // Constructor for unauthenticated LDAP.
        public LdapConnections(string ldapName, int portNumber, string serverAddress, string BaseDN, LdapTypeEnum directoryType, EncryptionType encryptionTypes, string schema)
        {
            // Checks run in this order (port, serverAddress, BaseDN, schema, ldapName) and stop at
            // the first failure, so only one argument is reported. A port of 0 or less is
            // rejected, but no upper bound is checked.
            if (portNumber <= 0)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamShouldHaveValidValue, nameof(portNumber)));
            }
            else if (string.IsNullOrEmpty(serverAddress))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(serverAddress)));
            }
            else if (string.IsNullOrEmpty(BaseDN))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(BaseDN)));
            }
            else if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(schema)));
            }
            else if (string.IsNullOrEmpty(ldapName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(ldapName)));
            }

            Port = portNumber;
            Server = serverAddress;
            // The base DN goes into Domain; there is no separate BaseDN property.
            Domain = BaseDN;
            DirectoryType = directoryType;
            EncryptionType = encryptionTypes;
            // Both public constructors always set ConnectionType to LDAP, whatever directoryType
            // says.
            ConnectionType = ConnectionType.LDAP;
            SchemaJson = schema;
            Name = ldapName;
            AuthenticationType = AuthenticationTypeEnum.ANONYMOUS;
        }
        // Constructor for authenticated LDAP.
        public LdapConnections(string ldapName, int portNumber, string serverAddress, string baseDN,
            LdapTypeEnum directoryType, EncryptionType encryptionTypes, string schema, string userName, string userPassword)
        {
            // The order here is port, serverAddress, ldapName, baseDN, schema. Only the first
            // failing argument is reported.
            if (portNumber <= 0)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamShouldHaveValidValue, nameof(portNumber)));
            }
            else if (string.IsNullOrEmpty(serverAddress))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(serverAddress)));
            }
            else if (string.IsNullOrEmpty(ldapName))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(ldapName)));
            }
            else if (string.IsNullOrEmpty(baseDN))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(baseDN)));
            }
            else if (string.IsNullOrEmpty(schema))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(schema)));
            }

            Port = portNumber;
            Server = serverAddress;
            Domain = baseDN;
            DirectoryType = directoryType;
            EncryptionType = encryptionTypes;
            ConnectionType = ConnectionType.LDAP;
            SchemaJson = schema;
            Name = ldapName;
            // userName and userPassword are stored as given, with no null or empty check.
            UserName = userName;
            UserPassword = userPassword;
            AuthenticationType = AuthenticationTypeEnum.BASIC;
        }
        public int Id { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// In case of Ad Directory this attribute hold Domain Information and in case of LDAP
        /// Connection it hold Base DN
        /// </summary>
        public string Domain { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public LdapTypeEnum DirectoryType { get; set; }
        /// <summary>
        /// Directory user search setting.
        /// </summary>
        public string UserSearchPattern { get; set; }
        /// <summary>
        /// Directory user search setting for SSO.
        /// </summary>
        public string AuthenitcateUserSearchPattern { get; set; }
        /// <summary>
        /// Directory group search setting.
        /// </summary>
        public string GroupSearchPattern { get; set; }
        /// <summary>
        /// Prefrance of details - like which attribute to use for fetching user name
        /// </summary>
        public string SchemaJson { get; set; }
        /// <summary>
        ///  Directory SSO search setting.
        ///  This is for Azure (Hybrid or Azure Ad) user check 
        ///  Hence we can isolate other user to login
        /// </summary>
        /// For Ldap 
        /// It is fixed as objectClass =user
        /// For Azure
        /// It is fixed as (OnPremisesImmutableId=*)
        public string SsoSearchPattern { get; set; }

        public EncryptionType EncryptionType { get; set; }

        public AuthenticationTypeEnum AuthenticationType { get; set; }

        public int CloudLinkId { get; set; }

        /// <summary>
        /// These referral, certificate and root container settings are not set by either
        /// constructor and keep their defaults until assigned.
        /// </summary>
        public bool FollowReferrals { get; set; }
        public bool FollowStaticReferrals { get; set; }
        public bool AcceptUntrustedCertificate { get; set; }
        public string RootContainer { get; set; }

        public int Status { get; set; }

        public string Message { get; set; }
    }
}

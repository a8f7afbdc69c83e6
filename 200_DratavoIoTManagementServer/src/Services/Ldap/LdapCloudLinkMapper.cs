/*
 * Converts LDAP connection settings and user and group principals between the management server's
 * own models and the cloud-link abstraction types. Connection settings go one way only, while
 * principals are mapped in both directions by paired overloads. Extra information is a single
 * string per key on the cloud-link side and a string array on the directories side. The shared
 * "||" separator splits it on the way in and joins it on the way out. A null principal maps to
 * null in every direction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AbstractionLdap = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using PropertiesLdap = Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Maps between Dratavo.IoT.ManagementServer LDAP types and Dratavo.CloudLink.Abstractions LDAP types.
    /// </summary>
    public static class LdapCloudLinkMapper
    {
        #region Constants

        // ReSharper disable once InconsistentNaming
        private static readonly string ValuesSeparator = "||";

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps the server-core connection info to the cloud-link LDAP connection info.
        /// </summary>
        public static AbstractionLdap.LdapConnectionInfo Map(PropertiesLdap.LdapConnectionConfiguration from)
        {
            // Copies the connection settings field by field, with DirectoryReferenceId going to
            // UniqueCharacteristic. The password is sent as Base64 of its UTF-8 bytes rather than
            // as plain text, so "ab" becomes "YWI=". A null password stays null instead of being
            // encoded.
            return new AbstractionLdap.LdapConnectionInfo
            {
                Server = from.Server,
                UniqueCharacteristic = from.DirectoryReferenceId,
                Port = from.Port,
                ProviderType = from.ProviderType,
                EncryptionType = from.DirectoriesEncryptionType,
                AuthenticationType = from.DirectoriesAuthenticationType,
                RootContainer = from.RootContainer,
                AcceptUntrustedCertificate = from.AcceptUntrustedCertificate,
                FollowReferrals = from.FollowReferrals,
                FollowStaticReferrals = from.FollowStaticReferrals,
                Schema = SchemaObjectBuilder.BuildCloudLinkDto(from.LdapConfigurationAttributes),
                UserCredential = new AbstractionLdap.UserCredential
                {
                    Name = from.UserName,
                    Password = from.UserPassword == null
                        ? null
                        : System.Convert.ToBase64String(Encoding.UTF8.GetBytes(from.UserPassword))
                }
            };
        }

        /// <summary>
        /// Maps a cloud-link <see cref="AbstractionLdap.UserPrincipal"/> to Dratavo.IoT.Directories UserPrincipal.
        /// </summary>
        public static Dratavo.IoT.Directories.Models.UserPrincipal MapUserPrincipal(AbstractionLdap.UserPrincipal from)
        {
            // A missing principal yields null rather than an empty model.
            if (from == null) return null;

            System.DateTime? expiryDateUtc = from.PasswordExpiryDate;
            // A timestamp of Local or Unspecified kind is relabelled as UTC without shifting its
            // clock value, so 10:00 Local becomes 10:00 UTC. Values that are already UTC and null
            // values pass through unchanged.
            if (expiryDateUtc.HasValue && expiryDateUtc.Value.Kind != System.DateTimeKind.Utc)
            {
                expiryDateUtc = System.DateTime.SpecifyKind(expiryDateUtc.Value, System.DateTimeKind.Utc);
            }

            // The constructor arguments are positional and must keep this exact order. The three
            // custom properties are set afterwards through the initializer.
            var to = new Dratavo.IoT.Directories.Models.UserPrincipal(
                from.Sid,
                from.DistinguishedName,
                from.AccountName,
                from.DisplayName,
                from.EmailAddress,
                from.UserPrincipalName,
                expiryDateUtc,
                from.FirstName,
                from.MiddleName,
                from.LastName,
                from.PhoneNumber,
                from.DomainName,
                from.PrimaryGroupId,
                from.Guid)
            {
                CustomProperty1 = from.CustomProperty1,
                CustomProperty2 = from.CustomProperty2,
                CustomProperty3 = from.CustomProperty3
            };
            // Custom attributes are copied entry by entry into the target's own collection, and a
            // null source adds nothing.
            if (from.CustomAttributes != null)
            {
                foreach (var pair in from.CustomAttributes)
                {
                    to.CustomAttributes.Add(pair.Key, pair.Value);
                }
            }
            if (from.ExtraInformation != null)
            {
                foreach (var pair in from.ExtraInformation)
                {
                    // The "||" separator is split with StringSplitOptions.None, so empty pieces
                    // are kept. For example, "a||b" becomes ["a","b"], "a||" becomes ["a",""] and
                    // "" becomes [""]. A value that contains "||" is always split into more
                    // elements.
                    to.ExtraInformation.Add(pair.Key, pair.Value.Split(new[] { ValuesSeparator }, System.StringSplitOptions.None));
                }
            }
            return to;
        }

        /// <summary>
        /// Maps a Dratavo.IoT.Directories <see cref="Dratavo.IoT.Directories.Models.UserPrincipal"/> to a
        /// cloud-link <see cref="AbstractionLdap.UserPrincipal"/>.
        /// </summary>
        public static AbstractionLdap.UserPrincipal MapUserPrincipal(Dratavo.IoT.Directories.Models.UserPrincipal from)
        {
            if (from == null) return null;
            // This is the reverse of the overload above. Extra information is flattened back to
            // one joined string per key through MapExtraInformation.
            return new AbstractionLdap.UserPrincipal
            {
                Sid = from.Sid,
                PrimaryGroupId = from.PrimaryGroupId,
                DistinguishedName = from.DistinguishedName,
                AccountName = from.AccountName,
                DisplayName = from.DisplayName,
                EmailAddress = from.EmailAddress,
                Guid = from.Guid,
                CustomAttributes = from.CustomAttributes,
                ExtraInformation = MapExtraInformation(from.ExtraInformation),
                UserPrincipalName = from.UserPrincipalName,
                PasswordExpiryDate = from.PasswordExpiryDate,
                FirstName = from.FirstName,
                MiddleName = from.MiddleName,
                LastName = from.LastName,
                DomainName = from.DomainName,
                PhoneNumber = from.PhoneNumber,
                CustomProperty1 = from.CustomProperty1,
                CustomProperty2 = from.CustomProperty2,
                CustomProperty3 = from.CustomProperty3,
                UserName = from.UserName
            };
        }

        /// <summary>
        /// Maps a <see cref="AbstractionLdap.GroupPrincipal"/> to Dratavo.IoT.Directories GroupPrincipal.
        /// </summary>
        public static Dratavo.IoT.Directories.Models.GroupPrincipal MapGroupPrincipal(AbstractionLdap.GroupPrincipal from)
        {
            if (from == null) return null;
            // A group is built from fewer identity fields than a user, and it has no expiry date
            // or name parts.
            var to = new Dratavo.IoT.Directories.Models.GroupPrincipal(
                from.Sid,
                from.DistinguishedName,
                from.AccountName,
                from.DisplayName,
                from.EmailAddress,
                from.Guid);
            // Custom attributes are copied entry by entry, and a null source is skipped.
            if (from.CustomAttributes != null)
            {
                foreach (var pair in from.CustomAttributes)
                {
                    to.CustomAttributes.Add(pair.Key, pair.Value);
                }
            }
            if (from.ExtraInformation != null)
            {
                foreach (var pair in from.ExtraInformation)
                {
                    // The split follows the same rule as for users, so empty segments survive and
                    // "x||y" becomes ["x","y"].
                    to.ExtraInformation.Add(pair.Key, pair.Value.Split(new[] { ValuesSeparator }, System.StringSplitOptions.None));
                }
            }
            return to;
        }

        /// <summary>
        /// Maps a Dratavo.IoT.Directories <see cref="Dratavo.IoT.Directories.Models.GroupPrincipal"/> to a
        /// cloud-link <see cref="AbstractionLdap.GroupPrincipal"/>.
        /// </summary>
        public static AbstractionLdap.GroupPrincipal MapGroupPrincipal(Dratavo.IoT.Directories.Models.GroupPrincipal from)
        {
            if (from == null) return null;
            // PrimaryGroupId is set to null because the directories group model supplies no such
            // value.
            return new AbstractionLdap.GroupPrincipal
            {
                Sid = from.Sid,
                PrimaryGroupId = null,
                DistinguishedName = from.DistinguishedName,
                AccountName = from.AccountName,
                DisplayName = from.DisplayName,
                EmailAddress = from.EmailAddress,
                Guid = from.Guid,
                CustomAttributes = from.CustomAttributes,
                ExtraInformation = MapExtraInformation(from.ExtraInformation),
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Flattens the server-core ExtraInformation dictionary into the cloud-link form: string[] values
        /// are joined with ValuesSeparator, other values are skipped.
        /// </summary>
        private static Dictionary<string, string> MapExtraInformation(Dictionary<string, object> from)
        {
            // A new dictionary is built so that the source dictionary is left unmodified.
            var to = new Dictionary<string, string>();
            foreach (var key in from.Keys)
            {
                // Only string-array values are carried over. A value of any other type, even a
                // single string, is dropped without an error. For example, {"mail": ["a","b"],
                // "n": 5} yields {"mail": "a||b"}.
                if (from[key] is string[] values)
                {
                    // An empty array joins to "". When that string is split on the way back it
                    // becomes [""], not an empty array.
                    to[key] = string.Join(ValuesSeparator, values);
                }
            }

            // Keys whose values were skipped are absent from the result rather than mapped to
            // null.
            return to;
        }

        #endregion
    }
}

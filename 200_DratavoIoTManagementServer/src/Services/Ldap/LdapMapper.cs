/*
 * Converts LDAP connection data between the web views, the stored entity and directory principals.
 * Update requests are copied onto new or existing entities: credentials are handled according to
 * the authentication type, and an uploaded certificate becomes PEM text. Entities are turned back
 * into views that show the certificate thumbprint and expiry but no password. Schema attributes
 * move between a view of three dictionaries and a flat list tagged by section, and AreEqual
 * compares two such lists.
 */
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.Directories.Models;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Services.Encryption;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DataModel = Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public static class LdapMapper
    {
        public static DataModel.LdapConnectionConfiguration Map(LdapUpdateDirectoryView from)
        {
            // Starts from a new entity, so any field the two-argument overload does not copy keeps
            // its default value.
            return Map(from, new DataModel.LdapConnectionConfiguration());
        }

        /// <summary>
        /// Overwrites the listed fields on the given entity and returns the same instance. Schema
        /// attributes are not touched here, and if no certificate is sent, any stored
        /// RootCertificatePem is left in place.
        /// </summary>
        public static DataModel.LdapConnectionConfiguration Map(LdapUpdateDirectoryView from, DataModel.LdapConnectionConfiguration to)
        {
            to.Name = from.Name;
            to.Server = from.Server;
            to.Port = from.Port;
            to.DirectoriesAuthenticationType = from.DirectoriesAuthenticationType;
            to.DirectoriesEncryptionType = from.DirectoriesEncryptionType;
            to.AcceptUntrustedCertificate = from.AcceptUntrustedCertificate;
            to.RootContainer = from.RootContainer;
            to.ProviderType = from.ProviderType;
            to.FollowReferrals = from.FollowReferrals;
            to.FollowStaticReferrals = from.FollowStaticReferrals;
            // LastModified is stamped on every mapping, even when no value changed.
            to.LastModified = DateTimeOffset.UtcNow;
            to.CloudLinkAgentId = from.CloudLinkAgentId;

            MapCredentials(from, to);

            if (!string.IsNullOrEmpty(from.RootCertificateBase64))
            {
                // Decodes the Base64 DER bytes and re-encodes them as a PEM block labelled
                // CERTIFICATE. Bad Base64 or bad certificate data throws here, since nothing is
                // caught.
                var certificate = new X509Certificate2(Convert.FromBase64String(from.RootCertificateBase64));
                to.RootCertificatePem = new string(PemEncoding.Write("CERTIFICATE", certificate.RawData));
            }

            return to;
        }

        private static void MapCredentials(LdapUpdateDirectoryView from, DataModel.LdapConnectionConfiguration to)
        {
            // Anonymous connections never keep a user name or password, even if the request sent
            // them.
            if (from.DirectoriesAuthenticationType == DataModel.DirectoriesAuthenticationType.Anonymous)
            {
                to.UserName = null;
                to.UserPassword = null;
                return;
            }

            to.UserName = from.UserName;

            // When SecretPresent is true, the stored password is kept as it is. Otherwise the sent
            // secret replaces it, and a missing UserPassword object sets the stored password to
            // null.
            if (from.UserPassword?.SecretPresent is not true)
            {
                to.UserPassword = from.UserPassword?.Secret;
            }
        }

        /// <summary>
        /// Builds an update request from a stored entity. The password and certificate are not
        /// carried over, so only the non-secret fields and the schema make the round trip.
        /// </summary>
        public static LdapUpdateDirectoryView MapToUpdateRequest(DataModel.LdapConnectionConfiguration from)
        {
            return new LdapUpdateDirectoryView
            {
                Name = from.Name,
                Server = from.Server,
                Port = from.Port,
                DirectoriesAuthenticationType = from.DirectoriesAuthenticationType,
                DirectoriesEncryptionType = from.DirectoriesEncryptionType,
                AcceptUntrustedCertificate = from.AcceptUntrustedCertificate,
                UserName = from.UserName,
                RootContainer = from.RootContainer,
                ProviderType = from.ProviderType,
                FollowReferrals = from.FollowReferrals,
                FollowStaticReferrals = from.FollowStaticReferrals,
                CloudLinkAgentId = from.CloudLinkAgentId,
                Schema = Map(from.LdapConfigurationAttributes),
            };
        }

        public static LdapConnectionView? Map(DataModel.LdapConnectionConfiguration? entity)
        {
            if (entity is null)
            {
                return null;
            }

            // The PEM text written by the update mapping is parsed again only to read the
            // thumbprint and the NotAfter date; with no PEM, both stay null.
            var cert = !string.IsNullOrEmpty(entity.RootCertificatePem) ? X509Certificate2.CreateFromPem(entity.RootCertificatePem) : null;

            return new LdapConnectionView
            {
                Id = entity.Id,
                Name = entity.Name,
                Server = entity.Server,
                Port = entity.Port,
                DirectoriesAuthenticationType = entity.DirectoriesAuthenticationType,
                RootCertificateThumbprint = cert?.Thumbprint,
                RootCertificateExpirationDate = cert?.NotAfter,
                DirectoriesEncryptionType = entity.DirectoriesEncryptionType,
                AcceptUntrustedCertificate = entity.AcceptUntrustedCertificate,
                UserName = entity.UserName,
                RootContainer = entity.RootContainer,
                ProviderType = entity.ProviderType,
                FollowReferrals = entity.FollowReferrals,
                FollowStaticReferrals = entity.FollowStaticReferrals,
                DirectoryReferenceId = entity.DirectoryReferenceId,
                IsActive = entity.IsActive,

                LastModified = entity.LastModified,

                CloudLinkAgentId = entity.CloudLinkAgentId,

                Schema = Map(entity.LdapConfigurationAttributes),
            };
        }

        /// <summary>
        /// Sorts flat attributes into the three section dictionaries. An attribute with any other
        /// section is dropped, and a key repeated within one section makes Dictionary.Add throw.
        /// </summary>
        public static LdapSchemaView Map(IEnumerable<DataModel.LdapConfigurationAttribute> attributes)
        {
            var schema = new LdapSchemaView
            {
                GeneralAttributes = [],
                GroupAttributes = [],
                UserAttributes = [],
            };

            foreach (var attr in attributes)
            {
                var target = attr.Section switch
                {
                    DataModel.LdapAttributeSection.General => schema.GeneralAttributes,
                    DataModel.LdapAttributeSection.Group => schema.GroupAttributes,
                    DataModel.LdapAttributeSection.User => schema.UserAttributes,
                    _ => null,
                };

                target?.Add(attr.Key, attr.Value);
            }

            return schema;
        }

        /// <summary>
        /// Flattens the three dictionaries in General, Group, User order and tags each row with its
        /// section. The default connection id of 0 is written as is into every row.
        /// </summary>
        public static List<DataModel.LdapConfigurationAttribute> Map(LdapSchemaView schema, int ldapConnectionId = 0) {
            var list = new List<DataModel.LdapConfigurationAttribute>();

            var general = schema.GeneralAttributes.Select(x => new DataModel.LdapConfigurationAttribute
            {
                LdapConnectionId = ldapConnectionId,
                Key = x.Key,
                Value = x.Value,
                Section = DataModel.LdapAttributeSection.General
            });
            list.AddRange(general);

            var groups = schema.GroupAttributes.Select(x => new DataModel.LdapConfigurationAttribute
            {
                LdapConnectionId = ldapConnectionId,
                Key = x.Key,
                Value = x.Value,
                Section = DataModel.LdapAttributeSection.Group
            });
            list.AddRange(groups);

            var users = schema.UserAttributes.Select(x => new DataModel.LdapConfigurationAttribute
            {
                LdapConnectionId = ldapConnectionId,
                Key = x.Key,
                Value = x.Value,
                Section = DataModel.LdapAttributeSection.User
            });
            list.AddRange(users);

            return list;
        }

        public static bool AreEqual(List<DataModel.LdapConfigurationAttribute> left, List<DataModel.LdapConfigurationAttribute> right)
        {
            // Differing counts fail at once. With equal counts, every left item must find a right
            // item with the same section and key and an equal value.
            if (left.Count != right.Count)
            {
                return false;
            }

            // The lookup key joins the section and the attribute key as text; duplicate keys in
            // the right list make ToDictionary throw.
            var leftMap = right.ToDictionary(x => x.Section + x.Key, x => x);

            foreach (var item in left)
            {
                if (!leftMap.TryGetValue(item.Section + item.Key, out var match))
                {
                    return false;
                }

                if (match.Value != item.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The directory Sid becomes the user's external id, and the given SecurityUser instance is
        /// updated and returned.
        /// </summary>
        public static SecurityUser MapToSecurityUser(UserPrincipal from, SecurityUser to)
        {
            to.ExternalId = from.Sid;
            to.UserName = from.UserName;
            to.Email = from.EmailAddress;
            // The names are joined with a single space, so a user with only a first name gets a
            // trailing space.
            to.FullName = $"{from.FirstName} {from.LastName}";
            to.DomainName = from.DomainName;
            return to;
        }

        public static LdapGroupPrincipalView Map(GroupPrincipal group)
        {
            return new LdapGroupPrincipalView
            {
                PrimaryGroupId = group.PrimaryGroupId,
                Guid = group.Guid,
                Sid = group.Sid,
                DistinguishedName = group.DistinguishedName,
                AccountName = group.AccountName,
                DisplayName = group.DisplayName,
                EmailAddress = group.EmailAddress,
                CustomAttributes = group.CustomAttributes,
                ExtraInformation = (Dictionary<string, object>)group.ExtraInformation,
            };
        }

        public static LdapUserPrincipalView Map(UserPrincipal user)
        {
            return new LdapUserPrincipalView
            {
                UserPrincipalName = user.UserPrincipalName,
                PasswordExpiryDate = user.PasswordExpiryDate,
                FirstName = user.FirstName,
                MiddleName = user.MiddleName,
                LastName = user.LastName,
                DomainName = user.DomainName,
                PhoneNumber = user.PhoneNumber,
                CustomProperty1 = user.CustomProperty1,
                CustomProperty2 = user.CustomProperty2,
                CustomProperty3 = user.CustomProperty3,
                UserName = user.UserName,
                PrimaryGroupId = user.PrimaryGroupId,
                Guid = user.Guid,
                Sid = user.Sid,
                DistinguishedName = user.DistinguishedName,
                AccountName = user.AccountName,
                DisplayName = user.DisplayName,
                EmailAddress = user.EmailAddress,
                CustomAttributes = user.CustomAttributes,
                ExtraInformation = (Dictionary<string, object>)user.ExtraInformation,
            };
        }

        /// <summary>
        /// Null passes through as null, so an absent secret stays absent; any other string,
        /// including an empty one, goes through the encryption service.
        /// </summary>
        public static string? MapSecret(string? secret, IEncryptionService encryptionService)
        {
            if (secret == null)
            {
                return null;
            }

            return encryptionService.Encrypt(secret);
        }
    }
}

/*
 * Checks an LDAP connection configuration and throws InvalidArgumentException or
 * InvalidStateException, each with an ErrorCode, at the first rule that fails. ValidateAsync runs
 * the length and presence checks first. It then checks the provider type, the linked cloud link
 * agent and the port, and finally queries the database for another connection on the same server
 * and port. The credential, certificate and schema checks are separate entry points, and private
 * helpers carry the per-field rules.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.Common.Directories;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Directories;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public static class LdapConnectionValidation
    {
        /// <summary>
        /// Checks run in order and stop at the first failure, so a request with several problems
        /// reports only the earliest one. The cloud link agent check and the duplicate check each
        /// issue a database query, and the agent lookup may also attach the loaded entity to the
        /// connection.
        /// </summary>
        public static async Task ValidateAsync(ApplicationDbContext context, LdapConnectionConfiguration connection)
        {
            // Name
            ValidateRequired(nameof(connection.Name), connection.Name);
            // ValidateRequired rejects null and empty; ValidateLength then allows up to 100
            // characters, so a 101-character name fails.
            ValidateLength(nameof(connection.Name), connection.Name, 100);

            // Server
            ValidateRequired(nameof(connection.Server), connection.Server);
            ValidateLength(nameof(connection.Server), connection.Server, 250);

            // UserName (optional)
            ValidateLength(nameof(connection.UserName), connection.UserName, 100);

            // Password
            ValidateLength(nameof(connection.UserPassword), connection.UserPassword, 250);

            // RootContainer (optional)
            ValidateLength(nameof(connection.RootContainer), connection.RootContainer, 500);

            // Only ActiveDirectory is accepted, as judged by IsOfTypeOrTest; any other provider
            // type ends validation here.
            if (!connection.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.ActiveDirectory))
            {
                throw new InvalidArgumentException(ErrorCode.LdapProviderTypeNotSupported, "Provider type not specified or not supported");
            }

            if (connection.CloudLinkAgentId is not null)
            {
                // An agent id that is set must match an existing row; if no row matches, the error
                // text is the field name.
                var cloudLinkAgent = await context.CloudLinkAgents.FirstOrDefaultAsync(x => x.Id == connection.CloudLinkAgentId.Value);
                if (cloudLinkAgent is null)
                {
                    throw new InvalidArgumentException(ErrorCode.DirectoryValueWasNotFoundInDatabase, nameof(connection.CloudLinkAgentId));
                }

                // An agent without a ClaId exists but cannot be used yet, so this is reported as a
                // state error rather than a bad argument.
                if (string.IsNullOrEmpty(cloudLinkAgent.ClaId))
                {
                    throw new InvalidStateException(ErrorCode.CloudLinkOperationNotAllowed, $"CLA {cloudLinkAgent.Name} is not yet configured");
                }

                // The navigation property is filled only when the caller left it null, so an agent
                // object that is already attached is kept.
                connection.CloudLinkAgent ??= cloudLinkAgent;
            }

            if (string.IsNullOrEmpty(connection.Server))
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionHostnameIsMissing, "Server address is required and can't be empty");
            }

            // RootContainer passed the optional length check above when it was null, but an empty
            // or null base DN is rejected here.
            if (string.IsNullOrEmpty(connection.RootContainer))
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionRootIsMissing, "Root Container (Base DN) is required and can't be empty");
            }

            // The pattern catches zero, negative values and values above 65535; for example 389
            // and 636 pass, while 0 and 70000 fail.
            if (connection.Port is <= 0 or > 65535)
            {
                throw new InvalidArgumentException(ErrorCode.LdapInvalidPort, "The port number must be a positive number between 1 and 65535");
            }

            // Excluding the connection's own Id lets an update keep its server and port; any other
            // row with the same Server and Port pair is a clash.
            var dupe = await context.LdapConnectionConfigurations.FirstOrDefaultAsync(x => x.Id != connection.Id && x.Server == connection.Server && x.Port == connection.Port);
            if (dupe is not null)
            {
                throw new InvalidArgumentException(ErrorCode.LdapDuplicateServerPort, $"Specified server and port are already used by different connection {dupe.Name ?? "?"}");
            }
        }

        public static void ValidateCredentials(LdapConnectionConfiguration updated)
        {
            // Anonymous is the only authentication type that may have an empty user name; the
            // password is not checked at all.
            if (string.IsNullOrEmpty(updated.UserName) && updated.DirectoriesAuthenticationType != DirectoriesAuthenticationType.Anonymous)
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionMissingUser, "User name is required for non-anonymous authentication type");
            }
        }

        public static void ValidateCertificate(LdapUpdateDirectoryView connection)
        {
            // Only TLS connections are checked, and IsCertificateValid accepts a missing
            // certificate, so a TLS connection without a root certificate passes.
            if (connection.DirectoriesEncryptionType == DirectoriesEncryptionType.Tls && !IsCertificateValid(connection.RootCertificateBase64))
            {
                throw new InvalidArgumentException(ErrorCode.LdapCertificateInvalid, "Can't create a certificate object from the data provided");
            }
        }

        public static void ValidateSchema(LdapSchemaView? schema)
        {
            if (schema is null)
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionPropertyMissing, "LDAP Connection Schema is required, but was null or empty");
            }

            // Each section must carry exactly the keys of the Active Directory defaults, no more
            // and no fewer; the values are not compared here.
            ValidateKeys(schema.GeneralAttributes, LdapDefaultSchemas.ActiveDirectory.GeneralAttributes, nameof(schema.GeneralAttributes));
            ValidateKeys(schema.GroupAttributes, LdapDefaultSchemas.ActiveDirectory.GroupAttributes, nameof(schema.GroupAttributes));
            ValidateKeys(schema.UserAttributes, LdapDefaultSchemas.ActiveDirectory.UserAttributes, nameof(schema.UserAttributes));

            // Values longer than 1000 characters are collected across all three sections so that
            // one error can name them all. A null value makes the comparison false, so it is never
            // collected.
            var dangerousAttributes = schema.GeneralAttributes.Concat(schema.GroupAttributes).Concat(schema.UserAttributes)
                .Where(pair => pair.Value?.Length > 1000)
                .Select(pair => pair.Key)
                .ToList();

            if (dangerousAttributes.Any())
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionSchemaAttributeExceedsMaxLength, $"Invalid LDAP connection schema. Max length of {1000} exceeded by the following attributes: {dangerousAttributes.ToCommaSeparated()}");
            }
        }

        private static void ValidateKeys(Dictionary<string, string> actual, IEnumerable<LdapSchemaDefaultAttributeView> expected, string name)
        {
            var actualKeys = actual.Keys;
            // The comparison is by set, so the order of keys in the request does not matter.
            var expectedKeys = expected.Select(x => x.Key).ToHashSet();

            if (!actualKeys.ToHashSet().SetEquals(expectedKeys))
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionSchemaInvalid, $"Invalid LDAP connection schema. Invalid list of {name}");
            }
        }

        private static void ValidateLength(string name, string? value, int maxLength)
        {
            if (value == null)
            {
                return;
            }

            if (value.Length > maxLength)
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionPropertyExceedesMaxLength, $"LDAP connection property {name} exceeds max length of {maxLength}");
            }
        }

        private static void ValidateRequired(string name, string? value)
        {
            if (value == null || value.Length == 0)
            {
                throw new InvalidArgumentException(ErrorCode.LdapConnectionPropertyMissing, $"LDAP connection property {name} is required, but was null or empty");
            }
        }

        /// <summary>
        /// Empty input counts as valid. Otherwise, any exception from Base64 decoding or
        /// certificate parsing, such as a FormatException for bad Base64, turns into false.
        /// </summary>
        private static bool IsCertificateValid(string? certificateBase64String)
        {
            if (string.IsNullOrEmpty(certificateBase64String))
            {
                return true;
            }

            try
            {
                _ = new X509Certificate2(Convert.FromBase64String(certificateBase64String));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

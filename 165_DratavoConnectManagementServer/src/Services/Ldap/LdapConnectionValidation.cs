/*
 * Checks LDAP connection settings and schemas before they are stored, throwing
 * InvalidArgumentException or InvalidStateException with a specific ErrorCode at the first rule
 * that is broken. ValidateAsync runs the field checks in memory, then queries the database for the
 * referenced cloud link agent and for another connection using the same server, so it needs an
 * ApplicationDbContext. ValidateCredentials, ValidateCertificate and ValidateSchema are separate
 * checks that callers run on their own. The private helpers hold the shared rules for required
 * values, lengths and certificates.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public static class LdapConnectionValidation
{
	/// <summary>
	/// Checks run in order and stop at the first failure. The database lookups happen only after
	/// the in-memory name, server, length and provider checks pass, and the conflict lookup is the
	/// last step.
	/// </summary>
	public static async Task ValidateAsync(ApplicationDbContext context, LdapConnectionConfiguration connection)
	{
		// Basic validation
		Validate(nameof(connection.Name), connection.Name);
		// Limits are Name 100, Server 250, UserName 100, UserPassword 250 and RootContainer 500
		// characters; a null value passes every length check.
		ValidateLength( nameof(connection.Name), connection.Name, 100);
		Validate(nameof( connection.Server), connection.Server);
		ValidateLength(nameof( connection.Server), connection.Server, 250);
		ValidateLength(nameof(connection.UserName), connection.UserName, 100);
		ValidateLength(nameof(connection.UserPassword), connection.UserPassword, 250);
		ValidateLength(nameof(connection.RootContainer), connection.RootContainer, 500);
		// The provider must pass IsOfTypeOrTest against ActiveDirectory; anything else is
		// rejected.
		if (!connection.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.ActiveDirectory))
			throw new InvalidArgumentException(ErrorCode.LdapConnectionNonSupportedProvider, $"Provider type not specified or not supported");
		if (connection.CloudLinkAgentId is { })
		{
			// The agent must exist and have a non-empty ClaId. When found, it is attached to the
			// connection only if its CloudLinkAgent navigation is still null, so an instance that
			// is already set is kept.
			var cloudLinkAgent = await context.CloudLinkAgents.FirstOrDefaultAsync(x => x.Id == connection.CloudLinkAgentId.Value);
			if (cloudLinkAgent == null)
				throw new InvalidArgumentException(ErrorCode.NotFoundCloudLinkAgent, nameof(connection.CloudLinkAgentId));
			if (string.IsNullOrEmpty(cloudLinkAgent.ClaId))
				throw new InvalidStateException(ErrorCode.CloudLinkAgentIsNotConfigured, $"CLA {cloudLinkAgent.Name} is not yet configured");
			connection.CloudLinkAgent ??= cloudLinkAgent;
		}
		if (string.IsNullOrEmpty(connection.Server))
			throw new InvalidArgumentException(ErrorCode.LdapConnectionEmptyServerAddress, $"Server address is required and can't be empty");
		if (string.IsNullOrEmpty(connection.RootContainer))
			throw new InvalidArgumentException(ErrorCode.LdapConnectionEmptyRootContainer, $"Root Container (Base DN) is required and can't be empty");
		// Port 0 or 65536 is rejected, while 1 through 65535 pass.
		if (connection.Port <= 0 || connection.Port > 65535)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionPortOutOfRange,$"The port number must be a positive number between 1 and 65535");
		// Conflict validations
		var conflicting = await context.LdapConnectionConfigurations.FirstOrDefaultAsync(x => x.Id != connection.Id && x.Server == connection.Server);
		// The conflict query matches any other record (different Id) whose Server string equals
		// this one. Port is not part of the match, so two connections to the same server on ports
		// 389 and 636 still conflict.
		if (conflicting != null)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionServerAlreadyUsed,$"Specified server and port are already used by different connection {conflicting.Name ?? "?"}");
	}

	public static void ValidateCredentials(LdapConnectionConfiguration updated)
	{
		// UserName may be null or empty only when the authentication type is Anonymous.
		if (string.IsNullOrEmpty(updated.UserName) && updated.DirectoriesAuthenticationType != DirectoriesAuthenticationType.Anonymous)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionEmptyCredentials, "User name is required for non-anonymous authentication type");
	}

	public static void ValidateCertificate(LdapUpdateDirectoryView connection)
	{
		// Only Ssl encryption checks the certificate, and even then a null or empty certificate
		// string is accepted.
		if (connection.DirectoriesEncryptionType == DirectoriesEncryptionType.Ssl && !IsCertificateValid( connection.RootCertificateBase64))
			throw new InvalidArgumentException(ErrorCode.LdapConnectionInvalidRootCertificate, "Can't create a certificate object from the data provided");
	}

	public static void ValidateSchema(LdapSchemaView schema)
	{
		// A null schema is rejected before any section is read.
		if (schema is null)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionRequiredPropertyNotSpecified, "LDAP Connection Schema is required, but was null or empty");
		// Each section's key set must equal the ActiveDirectory default keys exactly, ignoring
		// order, so a missing or extra key fails.
		ValidateKeys(schema.GeneralAttributes, LdapDefaultSchemas.ActiveDirectory.GeneralAttributes, nameof(schema.GeneralAttributes));
		ValidateKeys(schema.GroupAttributes, LdapDefaultSchemas.ActiveDirectory.GroupAttributes, nameof(schema.GroupAttributes));
		ValidateKeys(schema.UserAttributes, LdapDefaultSchemas.ActiveDirectory.UserAttributes, nameof(schema.UserAttributes));
		// Values longer than 1000 characters are collected across all three sections so the error
		// lists every offending key at once. A null value has no length and is never counted.
		var exceededValues = schema.GeneralAttributes
				.Concat(schema.GroupAttributes)
				.Concat(schema.UserAttributes)
				.Where(pair => pair.Value?.Length > 1000)
				.Select(pair => pair.Key)
				.ToList();
		if (exceededValues.Any())
		{
			throw new InvalidArgumentException(ErrorCode.LdapConnectionSchemaInvalidAttributeValueExceedsMaxLength,
				$"Invalid LDAP connection schema. Max length of {1000} exceeded by the following attributes: {exceededValues.ToCommaSeparated()}");
		}
	}

	private static void ValidateKeys(Dictionary<string, string> actual, IEnumerable<LdapSchemaDefaultAttributeView> expected, string name)
	{
		var actualKeys = actual.Keys;
		var expectedKeys = expected.Select(x => x.Key).ToHashSet();
		// SetEquals compares contents only, so duplicate keys in the expected defaults collapse
		// and do not change the result.
		if (!actualKeys.ToHashSet().SetEquals(expectedKeys))
		{
			throw new InvalidArgumentException(ErrorCode.LdapConnectionSchemaInvalidUnexpectedAttributeKey, "Invalid LDAP connection schema. Invalid list of " + name);
		}
	}

	private static void ValidateLength(string name, string value, int maxLength)
	{
		// Null is allowed here; required fields are checked separately by Validate.
		if (value == null)
			return;
		if (value.Length > maxLength)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionPropertyExceedsMaxLength, $"LDAP connection property {name} exceeds max length of {maxLength}");
	}

	private static void Validate(string name, string value)
	{
		if (value == null || value.Length == 0)
			throw new InvalidArgumentException(ErrorCode.LdapConnectionRequiredPropertyNotSpecified, $"LDAP connection property {name} is required, but was null or empty");
	}

	private static bool IsCertificateValid( string certificateBase64String)
	{
		if (string.IsNullOrEmpty(certificateBase64String))
			return true;
		try
		{
			// Any failure while decoding the base64 or parsing the certificate is caught and
			// reported as false rather than thrown.
			_ = new X509Certificate2(Convert.FromBase64String(certificateBase64String));
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}

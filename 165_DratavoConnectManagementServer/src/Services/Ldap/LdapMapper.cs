/*
 * Converts LDAP connection data between the web views and the stored LdapConnectionConfiguration,
 * and between schema dictionaries and per-section LdapConfigurationAttribute rows. Inbound,
 * Map(view, entity) overwrites the entity's fields in place, handles credentials by authentication
 * type and stores an uploaded base64 certificate as PEM. Outbound, Map(entity) reads that PEM back
 * and exposes only the thumbprint and expiry. The schema round-trips through the General, Group
 * and User sections, and AreEqual compares two attribute lists by section and key. The remaining
 * methods copy directory principals into views or a SecurityUser, and MapSecret encrypts a
 * non-null secret.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public static class LdapMapper
{
	/// <summary>
	/// Builds a new configuration, so Id and the schema attributes keep their defaults.
	/// </summary>
	public static LdapConnectionConfiguration Map(LdapUpdateDirectoryView from)
	{
		return Map(from, new LdapConnectionConfiguration());
	}

	/// <summary>
	/// Writes onto the given entity so a tracked record can be updated in place. Schema attributes
	/// are not touched here, and LastModified is always reset to the current UTC time.
	/// </summary>
	public static LdapConnectionConfiguration Map(LdapUpdateDirectoryView from, LdapConnectionConfiguration to)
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
		to.LastModified = DateTimeOffset.UtcNow;
		to.CloudLinkAgentId = from.CloudLinkAgentId;
		MapCredentials(from, to);
		// An empty certificate string leaves the existing RootCertificatePem unchanged. Parsing
		// throws on data that is not valid base64 or not a certificate; ValidateCertificate
		// performs the same parse, but only for Ssl encryption.
		if (!string.IsNullOrEmpty(from.RootCertificateBase64))
		{
			var cert = new X509Certificate2(Convert.FromBase64String(from.RootCertificateBase64));
			// The certificate is stored as PEM text built from its raw DER bytes under a
			// CERTIFICATE label.
			to.RootCertificatePem = new string(PemEncoding.Write(("CERTIFICATE"), cert.RawData));
		}
		return to;
	}

	private static void MapCredentials(LdapUpdateDirectoryView from, LdapConnectionConfiguration to)
	{
		// Anonymous connections drop any stored user name and password.
		if (from.DirectoriesAuthenticationType == DirectoriesAuthenticationType.Anonymous)
		{
			to.UserName = null;
			to.UserPassword = null;
			return;
		}
		to.UserName = from.UserName;
		// The password is replaced only when the view's secret is absent or marked as not present.
		// SecretPresent true keeps the stored password, and a null UserPassword clears it.
		if (from.UserPassword is not { SecretPresent: true })
			to.UserPassword = from.UserPassword?.Secret;
	}

	/// <summary>
	/// The request carries no password or certificate. Mapping it back through Map(view, entity)
	/// therefore keeps the stored certificate but clears the stored password.
	/// </summary>
	public static LdapUpdateDirectoryView MapToUpdateRequest(LdapConnectionConfiguration from)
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

	public static LdapConnectionView? Map(LdapConnectionConfiguration? entity)
	{
		if (entity == null) return null;
		// The certificate is parsed from the stored PEM only to expose its thumbprint and NotAfter
		// expiry; both are null when no certificate is stored.
		X509Certificate2? cert = !string.IsNullOrEmpty(entity.RootCertificatePem) ? X509Certificate2.CreateFromPem(entity.RootCertificatePem) : null;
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

	public static LdapSchemaView Map(IEnumerable<LdapConfigurationAttribute> attributes)
	{
		var schema = new LdapSchemaView
		{
			GeneralAttributes = new Dictionary<string, string>(),
			GroupAttributes = new Dictionary<string, string>(),
			UserAttributes = new Dictionary<string, string>()
		};
		foreach (var attribute in attributes)
		{
			// Attributes whose section is not General, Group or User are skipped. A duplicate key
			// within one section makes Dictionary.Add throw.
			var section = attribute.Section switch
			{
				LdapAttributeSection.General => schema.GeneralAttributes,
				LdapAttributeSection.Group => schema.GroupAttributes,
				LdapAttributeSection.User => schema.UserAttributes,
				_ => null
			};
			section?.Add(attribute.Key, attribute.Value);
		}
		return schema;
	}

	/// <summary>
	/// Rows come out in General, Group, User order, and the connection id defaults to 0 when the
	/// caller does not pass one.
	/// </summary>
	public static List<LdapConfigurationAttribute> Map(LdapSchemaView schema, int ldapConnectionId = 0)
	{
		static LdapConfigurationAttribute Map(KeyValuePair<string, string> x, LdapAttributeSection section, int ldapConnectionId = 0)
		{
			return new LdapConfigurationAttribute { LdapConnectionId = ldapConnectionId, Key = x.Key, Value = x.Value, Section = section };
		}
		var attributes = new List<LdapConfigurationAttribute>();
		var general = schema.GeneralAttributes.Select(x => Map(x, LdapAttributeSection.General, ldapConnectionId));
		attributes.AddRange(general);
		var group = schema.GroupAttributes.Select(x => Map(x, LdapAttributeSection.Group, ldapConnectionId));
		attributes.AddRange(group);
		var user = schema.UserAttributes.Select(x => Map(x, LdapAttributeSection.User, ldapConnectionId));
		attributes.AddRange(user);
		return attributes;
	}

	public static bool AreEqual(List<LdapConfigurationAttribute> left, List<LdapConfigurationAttribute> right)
	{
		// Lists of different length are unequal before any lookup is made.
		if (left.Count != right.Count)
			return false;
		// The lookup key is the section name followed by the attribute key; for example, General
		// and cn give Generalcn. A duplicate key of this kind in right makes ToDictionary throw.
		var rightAttributes = right.ToDictionary(x => x.Section.ToString() + x.Key, x => x);
		foreach (var attribute in left)
		{
			if (!rightAttributes.TryGetValue(attribute.Section.ToString() + attribute.Key, out var match))
				return false;
			// Values are compared with ordinal string equality, so a difference in case counts as
			// a change.
			if (match.Value != attribute.Value)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Overwrites identity fields on the given user and returns the same instance; ExternalId comes
	/// from the principal's Sid.
	/// </summary>
	public static SecurityUser MapToSecurityUser(UserPrincipal from, SecurityUser to)
	{
		to.ExternalId = from.Sid;
		to.UserName = from.UserName;
		to.Email = from.EmailAddress;
		// A missing name part leaves a stray space; for example, FirstName Ann with no LastName
		// gives "Ann ".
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
			ExtraInformation = group.ExtraInformation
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
			ExtraInformation = user.ExtraInformation
		};
	}
	
	/// <summary>
	/// Null passes through as null, and any other value is encrypted by the given service.
	/// </summary>
	public static string? MapSecret(string? secret, IEncryptionService encryptionService)
	{
		if (secret is null) return null;
		return encryptionService.Encrypt(secret);
	}
}

/*
 * Converts LDAP settings and directory principals between the management server's models and the
 * CloudLink legacy directory-service contracts. Map builds a connection description from a stored
 * configuration, translating the provider, encryption and authentication enums through private
 * switches. The paired MapUserPrincipal and MapGroupPrincipal overloads convert in both
 * directions. Inbound, each extra-information string is split on ValuesSeparator into an array;
 * outbound, MapExtraInformation joins string arrays back with the same separator. A null principal
 * maps to null either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using UserPrincipal = Dratavo.Connect.Directories.Models.UserPrincipal;
using GroupPrincipal = Dratavo.Connect.Directories.Models.GroupPrincipal;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public static class LdapCloudLinkMapper
{
    /// <summary>
    /// Both the inbound split and the outbound join use this separator, so list values survive a
    /// round trip: "a||b" becomes ["a", "b"] and joins back to "a||b".
    /// </summary>
    private static readonly string ValuesSeparator = "||";

    /// <summary>
    /// DirectoryReferenceId is carried as UniqueCharacteristic. The password is only Base64-encoded
    /// from its UTF-8 bytes, not encrypted: "pw" is sent as "cHc=". A null password stays null
    /// rather than becoming an empty string.
    /// </summary>
    public static LdapConnectionInfo Map(LdapConnectionConfiguration from)
    {
        return new LdapConnectionInfo
        {
            Server = from.Server,
            UniqueCharacteristic = from.DirectoryReferenceId,
            Port = from.Port,
            ProviderType = MapProviderType(from.ProviderType),
            EncryptionType = MapEncryptionType(from.DirectoriesEncryptionType),
            AuthenticationType = MapAuthenticationType(from.DirectoriesAuthenticationType),
            RootContainer = from.RootContainer,
            AcceptUntrustedCertificate = from.AcceptUntrustedCertificate,
            FollowReferrals = from.FollowReferrals,
            FollowStaticReferrals = from.FollowStaticReferrals,
            Schema = SchemaObjectBuilder.BuildCloudLinkDto(from.LdapConfigurationAttributes),
            UserCredential = new UserCredential
            {
                Name = from.UserName,
                Password = from.UserPassword is null ? null : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(from.UserPassword))
            }
        };
    }

    /// <summary>
    /// Mapped by name: the relay's enums number their members differently. Undefined, the generic
    /// Ldap provider and Test have no named counterpart and use the relay's generic context.
    /// </summary>
    private static ContextProviderType MapProviderType(DirectoriesProviderType from) => from switch
    {
        DirectoriesProviderType.ActiveDirectory => ContextProviderType.ActiveDirectory,
        DirectoriesProviderType.OPEN_LDAP => ContextProviderType.OpenDirectory,
        _ => ContextProviderType.Undefined,
    };

    /// <summary>
    /// Only Ssl has a counterpart here; every other encryption value is sent as None.
    /// </summary>
    private static EncryptionType MapEncryptionType(DirectoriesEncryptionType from) => from switch
    {
        DirectoriesEncryptionType.Ssl => EncryptionType.Ssl,
        _ => EncryptionType.None,
    };

    /// <summary>
    /// NTLM has no relay counterpart and is sent as Negotiate, as connections treat it.
    /// </summary>
    private static AuthenticationType MapAuthenticationType(DirectoriesAuthenticationType from) => from switch
    {
        DirectoriesAuthenticationType.Basic => AuthenticationType.Basic,
        DirectoriesAuthenticationType.Negotiate => AuthenticationType.Negotiate,
        DirectoriesAuthenticationType.NTLM => AuthenticationType.Negotiate,
        _ => AuthenticationType.Anonymous,
    };

    /// <summary>
    /// Inbound user mapping: a null contract yields null, and the contract's flat string
    /// dictionaries are copied into the model's own collections.
    /// </summary>
    public static UserPrincipal? MapUserPrincipal(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal? from)
    {
        if (from is null)
        {
            return null;
        }

        // Only the Kind label is changed, not the clock value: 10:00 marked Local or Unspecified
        // stays 10:00 but is marked Utc. An expiry date that is already Utc passes through
        // unchanged.
        DateTime? passwordExpiryDate = from.PasswordExpiryDate;
        if (passwordExpiryDate is not null && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
        {
            passwordExpiryDate = DateTime.SpecifyKind(passwordExpiryDate.Value, DateTimeKind.Utc);
        }

        // Arguments are positional, so their order must follow the model constructor's parameter
        // order; the three custom properties are set afterwards through the initializer.
        UserPrincipal result = new(
            from.Sid,
            from.DistinguishedName,
            from.AccountName,
            from.DisplayName,
            from.EmailAddress,
            from.UserPrincipalName,
            passwordExpiryDate,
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

        // A null dictionary is skipped rather than iterated.
        if (from.CustomAttributes is not null)
        {
            foreach (KeyValuePair<string, string> attribute in from.CustomAttributes)
            {
                result.CustomAttributes.Add(attribute.Key, attribute.Value);
            }
        }

        if (from.ExtraInformation is not null)
        {
            foreach (KeyValuePair<string, string> attribute in from.ExtraInformation)
            {
                // "x||y" becomes ["x", "y"]; a value without the separator becomes a one-element
                // array, and an empty string becomes [""].
                result.ExtraInformation.Add(attribute.Key, attribute.Value.Split(ValuesSeparator));
            }
        }

        return result;
    }

    /// <summary>
    /// Outbound user mapping, the reverse of the overload above. CustomAttributes is assigned
    /// directly, while ExtraInformation must be flattened into joined strings.
    /// </summary>
    public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal? MapUserPrincipal(UserPrincipal? from)
    {
        if (from is null)
        {
            return null;
        }

        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal result = new()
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
            CustomProperty3 = from.CustomProperty3
            // UserName is the account name, already carried by AccountName; the contract has no UserName.
        };

        return result;
    }

    /// <summary>
    /// Inbound group mapping follows the same steps as the user overload, but the group model takes
    /// only the six identity fields.
    /// </summary>
    public static GroupPrincipal? MapGroupPrincipal(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal? from)
    {
        if (from is null)
        {
            return null;
        }

        GroupPrincipal result = new(
            from.Sid,
            from.DistinguishedName,
            from.AccountName,
            from.DisplayName,
            from.EmailAddress,
            from.Guid);

        if (from.CustomAttributes is not null)
        {
            foreach (KeyValuePair<string, string> attribute in from.CustomAttributes)
            {
                result.CustomAttributes.Add(attribute.Key, attribute.Value);
            }
        }

        if (from.ExtraInformation is not null)
        {
            foreach (KeyValuePair<string, string> attribute in from.ExtraInformation)
            {
                result.ExtraInformation.Add(attribute.Key, attribute.Value.Split(ValuesSeparator));
            }
        }

        return result;
    }

    public static Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal? MapGroupPrincipal(GroupPrincipal? from)
    {
        if (from is null)
        {
            return null;
        }

        // Groups send no PrimaryGroupId, so the contract field is always null here.
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal result = new()
        {
            Sid = from.Sid,
            PrimaryGroupId = null,
            DistinguishedName = from.DistinguishedName,
            AccountName = from.AccountName,
            DisplayName = from.DisplayName,
            EmailAddress = from.EmailAddress,
            Guid = from.Guid,
            CustomAttributes = from.CustomAttributes,
            ExtraInformation = MapExtraInformation(from.ExtraInformation)
        };

        return result;
    }

    /// <summary>
    /// Only entries whose value is a string array are kept; a value of any other type, or null, is
    /// dropped without error. For example, {"mail": ["a", "b"], "count": 3} becomes {"mail":
    /// "a||b"}.
    /// </summary>
    private static Dictionary<string, string> MapExtraInformation(Dictionary<string, object> from)
    {
        Dictionary<string, string> result = new();
        foreach (string key in from.Keys)
        {
            if (from[key] is string?[] stringArray)
            {
                // string.Join writes a null element as empty text, so ["a", null] becomes "a||".
                // Splitting that string again gives ["a", ""], not the original null.
                result[key] = string.Join(ValuesSeparator, stringArray);
            }
        }

        return result;
    }
}

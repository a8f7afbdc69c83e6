using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// Represents a user.
    /// </summary>
    public class UserView
    {
        /// <summary>
        /// Parameterless constructor kept for JSON deserialization.
        /// </summary>
        public UserView()
        {
        }

        /// <summary>
        /// roleNames and groupNames may be null and then become empty lists. user.Source must name
        /// an IDPSource member, otherwise Enum.Parse throws.
        /// </summary>
        public UserView(SecurityUser user, IEnumerable<string> roleNames, IEnumerable<string> groupNames)
        {
            Id = user.GetUserId();
            Email = user.Email;
            // Always sent as an empty string. The phone number is never copied from the user.
            PhoneNumber = "";
            UserName = user.GetUserName();
            // Domain users are shown with a backslash prefix, for example "CORP" and "Jane Doe"
            // give "CORP\Jane Doe".
            FullName = string.IsNullOrEmpty(user.DomainName) ? user.FullName : $@"{user.DomainName}\{user.FullName}";
            IsEnabled = user.IsEnabled;
            IsLoggedIn = user.IsLoggedIn;
            IsPasswordChangeRequired = user.IsPasswordChangeRequired;
            Source = (IDPSource)Enum.Parse(typeof(IDPSource), user.Source);
            LastLogin = user.LastLogin;
            // Counts as locked only while the lock is still running. With no end time the lock is
            // indefinite. For example, a LockedOutUntil one minute in the past gives false even
            // though the stored flag is set.
            IsLockedOut = user.IsLockedOut && (user.LockedOutUntil == null || user.LockedOutUntil > DateTimeOffset.UtcNow);
            FailedLoginAttempts = user.FailedLoginAttempts;
            LdapConnectionId = user.LdapConnectionConfigurationId;
            DomainName = user.DomainName;

            RoleNames = new List<string>();
            if (roleNames != null)
            {
                RoleNames.AddRange(roleNames);
            }

            GroupNames = new List<string>();
            if (groupNames != null)
            {
                GroupNames.AddRange(groupNames);
            }
        }

        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("email")]
        [System.Text.Json.Serialization.JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonProperty("phoneNumber")]
        [System.Text.Json.Serialization.JsonPropertyName("phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The constructor never fills this. It is only set when a request body is deserialized.
        /// </summary>
        [JsonProperty("password")]
        [System.Text.Json.Serialization.JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonProperty("userName")]
        [System.Text.Json.Serialization.JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonProperty("isEnabled")]
        [System.Text.Json.Serialization.JsonPropertyName("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("isLoggedIn")]
        [System.Text.Json.Serialization.JsonPropertyName("isLoggedIn")]
        public bool IsLoggedIn { get; set; }

        [JsonProperty("roles")]
        [System.Text.Json.Serialization.JsonPropertyName("roles")]
        public List<string> RoleNames { get; set; }

        [JsonProperty("groups")]
        [System.Text.Json.Serialization.JsonPropertyName("groups")]
        public List<string> GroupNames { get; set; }

        [JsonProperty("fullName")]
        [System.Text.Json.Serialization.JsonPropertyName("fullName")]
        public string FullName { get; set; }

        [JsonProperty("isPasswordChangeRequired")]
        [System.Text.Json.Serialization.JsonPropertyName("isPasswordChangeRequired")]
        public bool IsPasswordChangeRequired { get; set; }

        [JsonProperty("source")]
        [System.Text.Json.Serialization.JsonPropertyName("source")]
        public IDPSource Source { get; set; }

        /// <summary>
        /// Null when the user has never logged in.
        /// </summary>
        [JsonProperty("lastLogin")]
        [System.Text.Json.Serialization.JsonPropertyName("lastLogin")]
        public DateTimeOffset? LastLogin { get; set; }

        [JsonProperty("isLockedOut")]
        [System.Text.Json.Serialization.JsonPropertyName("isLockedOut")]
        public bool IsLockedOut { get; set; }

        [JsonProperty("failedLoginAttempts")]
        [System.Text.Json.Serialization.JsonPropertyName("failedLoginAttempts")]
        public int FailedLoginAttempts { get; set; }

        // LDAP fields.
        [JsonProperty("ldapConnectionId")]
        [System.Text.Json.Serialization.JsonPropertyName("ldapConnectionId")]
        public int? LdapConnectionId { get; set; }

        /// <summary>
        /// Holds the bare domain separately, because FullName may already carry it as a prefix.
        /// </summary>
        [JsonProperty("domainName")]
        [System.Text.Json.Serialization.JsonPropertyName("domainName")]
        public string DomainName { get; set; }
    }
}

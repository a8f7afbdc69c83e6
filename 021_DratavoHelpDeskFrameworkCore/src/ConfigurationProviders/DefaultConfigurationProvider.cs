/*
 * Maps configuration objects to and from a key/text settings store. GetSettings finds each public
 * instance property that carries ConfigurationSettingAttribute, and each one becomes one stored
 * text under the attribute's key, scoped by the provider's group and user. ReadConfiguration
 * builds a new T and fills it, falling back from the user scope to the group scope to the global
 * scope. UpdateConfiguration writes each readable property back, deleting on null, and then
 * returns a fresh read. Values pass through the property type's TypeConverter in the invariant
 * culture, and EncryptToStorage settings also pass through the RSA key in both directions.
 */
namespace Dratavo.HelpDesk.Framework.Configuration.Providers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
    using Dratavo.HelpDesk.Framework.Core.Cryptography;

    /// <summary>
    /// Reads and writes configuration types property by property: each property marked with
    /// <see cref="ConfigurationSettingAttribute"/> is one setting of the settings store, in the scope of the
    /// provider's group and user where the setting is a group or user setting.
    /// </summary>
    public class DefaultConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// With no key, group or user, every setting is read and written in the global scope, and
        /// any encrypted setting throws.
        /// </summary>
        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider)
            : this(settingsDataProvider, null, null, null)
        {
        }

        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider, IRsaKey asymmetricKey, int? groupId, Guid? userInfoPublicId)
        {
            // A missing store fails here, but a missing key is accepted and only fails once an
            // encrypted setting is read or written.
            SettingsDataProvider = settingsDataProvider ?? throw new ArgumentNullException(nameof(settingsDataProvider));
            AsymmetricKey = asymmetricKey;
            GroupId = groupId;
            UserInfoPublicId = userInfoPublicId;
        }

        public int? GroupId { get; }

        protected Guid? UserInfoPublicId { get; }

        private ISettingsDataProvider SettingsDataProvider { get; }

        private IRsaKey AsymmetricKey { get; }

        public T ReadConfiguration<T>() where T : new()
        {
            return ReadConfiguration<T>(false);
        }

        /// <summary>
        /// A user or group setting falls back to the group's, then the global value; one stored nowhere takes the
        /// property's <see cref="DefaultValueAttribute"/>, or keeps what the constructor set.
        /// </summary>
        /// <param name="skipGroupSpecific">Read group settings as if the provider had no group.</param>
        public virtual T ReadConfiguration<T>(bool skipGroupSpecific) where T : new()
        {
            var configuration = new T();
            // Read-only properties are skipped because they cannot be assigned.
            foreach (var (property, setting) in GetSettings(typeof(T)).Where(s => s.Property.CanWrite))
            {
                // skipGroupSpecific drops only the group; a user setting still uses the provider's
                // user.
                var groupId = setting.IsGroupSetting && !skipGroupSpecific ? GroupId : null;
                var userId = setting.IsUserSetting ? UserInfoPublicId : null;
                // Lookup order traced: for a group and user setting with group 5 and user U, the
                // lookups are (5,U), then (5,null), then (null,null). A user-only setting tries
                // (null,U) and then (null,null). A group-only setting tries (5,null) and then
                // (null,null). A global setting makes a single lookup.
                if (SettingsDataProvider.TryGetValue(setting.Key, groupId, userId, out var text)
                    || (userId != null && SettingsDataProvider.TryGetValue(setting.Key, groupId, null, out text))
                    || (groupId != null && SettingsDataProvider.TryGetValue(setting.Key, null, null, out text)))
                {
                    // A stored null is not decrypted; the property is set to null without
                    // conversion.
                    if (setting.EncryptToStorage && text != null)
                    {
                        text = Decrypt(setting.Key, text);
                    }

                    // Parsing uses the invariant culture, matching how UpdateConfiguration formats
                    // the text, so values round-trip regardless of the thread culture.
                    property.SetValue(configuration, text == null ? null : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text));
                }
                else if (property.GetCustomAttribute<DefaultValueAttribute>() is DefaultValueAttribute defaultValue)
                {
                    // The default value is assigned as it is, without going through the converter.
                    property.SetValue(configuration, defaultValue.Value);
                }
                else if (setting.Required)
                {
                    // A property that is not required keeps whatever new T() gave it.
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "The required setting {0} of {1} is not stored.", setting.Key, typeof(T).FullName));
                }
            }

            return configuration;
        }

        public virtual T UpdateConfiguration<T>(T configuration) where T : new()
        {
            return UpdateConfiguration(configuration, false);
        }

        /// <summary>
        /// Stores every setting of the configuration (a null value removes the stored one) and reads it back.
        /// </summary>
        /// <param name="ignoreGroupSettingsWhenNoGroupId">Leave group settings alone when the provider has no group, instead of storing them globally.</param>
        public virtual T UpdateConfiguration<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId) where T : new()
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            foreach (var (property, setting) in GetSettings(typeof(T)).Where(s => s.Property.CanRead))
            {
                // With this flag and no group, group settings are neither stored nor deleted;
                // without the flag, they go to the global scope.
                if (setting.IsGroupSetting && GroupId == null && ignoreGroupSettingsWhenNoGroupId)
                {
                    continue;
                }

                var groupId = setting.IsGroupSetting ? GroupId : null;
                var userId = setting.IsUserSetting ? UserInfoPublicId : null;
                var value = property.GetValue(configuration);
                if (value == null)
                {
                    // Only the exact scope is deleted, so a value stored in a wider scope remains
                    // and is what the final read returns.
                    SettingsDataProvider.Delete(setting.Key, groupId, userId);
                    continue;
                }

                var text = TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                // Encryption happens after formatting, so the stored text is the cipher of the
                // invariant string.
                SettingsDataProvider.SetValue(setting.Key, groupId, userId, setting.EncryptToStorage ? Encrypt(setting.Key, text) : text);
            }

            // The caller gets a new object, not the one passed in, including any fallbacks and
            // defaults that filled unset values.
            return ReadConfiguration<T>(false);
        }

        /// <summary>
        /// Removes the stored settings of the type in the provider's scope.
        /// </summary>
        public virtual void DeleteConfiguration(Type configurationType)
        {
            if (configurationType == null)
            {
                throw new ArgumentNullException(nameof(configurationType));
            }

            foreach (var (_, setting) in GetSettings(configurationType))
            {
                // Unlike read and update, no CanRead or CanWrite filter applies, so every marked
                // property's key is removed, but only in this exact scope.
                SettingsDataProvider.Delete(setting.Key, setting.IsGroupSetting ? GroupId : null, setting.IsUserSetting ? UserInfoPublicId : null);
            }
        }

        private static IEnumerable<(PropertyInfo Property, ConfigurationSettingAttribute Setting)> GetSettings(Type type)
        {
            // The attribute lookup searches inherited members, so an override of a marked property
            // still counts as a setting.
            return from property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                   let setting = property.GetCustomAttribute<ConfigurationSettingAttribute>(true)
                   where setting != null
                   select (property, setting);
        }

        private string Encrypt(string key, string text)
        {
            // The exception names only the key, never the text.
            if (AsymmetricKey == null || !AsymmetricKey.TryEncrypt64(text, out var encrypted))
            {
                throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "The setting {0} cannot be encrypted for storage.", key));
            }

            return encrypted;
        }

        private string Decrypt(string key, string text)
        {
            if (AsymmetricKey == null || !AsymmetricKey.TryDecrypt64(text, out var plainText))
            {
                throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "The stored setting {0} cannot be decrypted.", key));
            }

            return plainText;
        }
    }
}

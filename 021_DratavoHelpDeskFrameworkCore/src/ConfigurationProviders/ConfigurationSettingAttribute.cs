namespace Dratavo.HelpDesk.Framework.Configuration
{
    using System;

    /// <summary>
    /// Marks a property of a configuration type as the stored setting of the key; a property with neither
    /// <see cref="IsGroupSetting"/> nor <see cref="IsUserSetting"/> is global.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class ConfigurationSettingAttribute : Attribute
    {
        public ConfigurationSettingAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>
        /// The setting has a value per user group.
        /// </summary>
        public bool IsGroupSetting { get; set; }

        /// <summary>
        /// The setting has a value per user.
        /// </summary>
        public bool IsUserSetting { get; set; }

        /// <summary>
        /// The value is stored encrypted with the provider's key.
        /// </summary>
        public bool EncryptToStorage { get; set; }

        /// <summary>
        /// Reading fails when the setting is stored nowhere and the property has no default value.
        /// </summary>
        public bool Required { get; set; }
    }
}

/*
 * Holds SMTP sending settings that travel as JSON under their DataMember names and persist as
 * group configuration settings keyed "SmtpEmailConfiguration.*". Authentication is written as its
 * enum name by StringEnumConverter rather than as a number. The password is split in two: Password
 * and UpdatePassword travel in the contract but have no setting key, while StoredPassword is bound
 * to storage and marked for encryption.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    [DataContract]
    public class SmtpEmailConfiguration
    {
        [ConfigurationSetting("SmtpEmailConfiguration.isEnabled", IsGroupSetting = true)]
        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.host", IsGroupSetting = true)]
        [DefaultValue("")]
        [Required]
        [DataMember(Name = "host")]
        public string Host { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.port", IsGroupSetting = true)]
        [DefaultValue(587)]
        [Required]
        [DataMember(Name = "port")]
        public int Port { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.authentication", IsGroupSetting = true)]
        [JsonConverter(typeof(StringEnumConverter))]
        [Required]
        [DataMember(Name = "authentication")]
        public SmtpAuthenticationType Authentication { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.useSsl", IsGroupSetting = true)]
        [DefaultValue(true)]
        [Required]
        [DataMember(Name = "useSsl")]
        public bool UseSsl { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.fromName", IsGroupSetting = true)]
        [Required]
        [DataMember(Name = "fromName")]
        public string FromName { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.fromEmail", IsGroupSetting = true)]
        [DefaultValue("")]
        [Required]
        [DataMember(Name = "fromEmail")]
        public string FromEmail { get; set; }

        [ConfigurationSetting("SmtpEmailConfiguration.userName", IsGroupSetting = true)]
        [DefaultValue("")]
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// This flag and Password have no ConfigurationSetting, so neither is stored under a key of
        /// its own.
        /// </summary>
        [DataMember(Name = "updatePassword")]
        public bool UpdatePassword { get; set; }

        [DefaultValue("")]
        [DataMember(Name = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Without a DataMember, StoredPassword is left out of the serialized contract.
        /// EncryptToStorage marks its value to be encrypted when it is persisted.
        /// </summary>
        [ConfigurationSetting("SmtpEmailConfiguration.password", IsGroupSetting = true, EncryptToStorage = true)]
        public string StoredPassword { get; set; }
    }
}

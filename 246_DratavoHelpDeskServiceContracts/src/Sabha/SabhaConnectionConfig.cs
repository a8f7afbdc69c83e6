/*
 * Sabha client credentials and grant types bound to configuration, with the client secret
 * encrypted in storage.
 */
using Dratavo.HelpDesk.Framework.Configuration;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Sabha
{
    [DataContract]
    public sealed class SabhaConnectionConfig
    {
        /// <summary>
        /// A DataMember without a Name serializes each member under its property name, such as
        /// ClientId, unlike the lowercase names used elsewhere. IsGroupSetting is false on all six
        /// settings.
        /// </summary>
        [DataMember]
        [ConfigurationSetting("ClientId", IsGroupSetting = false)]
        public string ClientId { get; set; }

        [DataMember]
        [ConfigurationSetting("ClientSecret", IsGroupSetting = false, EncryptToStorage = true)]
        public string ClientSecret { get; set; }

        [DataMember]
        [ConfigurationSetting("ClientTokenGrantType", IsGroupSetting = false)]
        public string ClientTokenGrantType { get; set; }

        [DataMember]
        [ConfigurationSetting("UserTokenGrantType", IsGroupSetting = false)]
        public string UserTokenGrantType { get; set; }

        [DataMember]
        [ConfigurationSetting("DeviceTokenGrantType", IsGroupSetting = false)]
        public string DeviceTokenGrantType { get; set; }

        [DataMember]
        [ConfigurationSetting("AssistClientProviderId", IsGroupSetting = false)]
        public string AssistClientProviderId { get; set; }
    }
}

/*
 * Minimum and maximum queue timeouts read from configuration, with declared defaults of 0 and
 * 9999.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public sealed class SupportQueueConfig
    {
        /// <summary>
        /// Serialized as supportQueueMinTimeout and supportQueueMaxTimeout, JSON names that differ
        /// from the property names.
        /// </summary>
        [DataMember(Name = "supportQueueMinTimeout")]
        [ConfigurationSetting("SupportQueueMinTimeout"), DefaultValue(0)]
        public int MinTimeoutInMinutes { get; set; }

        [DataMember(Name = "supportQueueMaxTimeout")]
        [ConfigurationSetting("SupportQueueMaxTimeout"), DefaultValue(9999)]
        public int MaxTimeoutInMinutes { get; set; }
    }
}

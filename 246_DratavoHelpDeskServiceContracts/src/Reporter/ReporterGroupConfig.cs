namespace Dratavo.HelpDesk.Service.Contracts.Reporter
{
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Framework.Configuration;

    /// <summary>
    /// The device-management user group whose users are the reporters, and whether it is an LDAP group.
    /// </summary>
    [DataContract]
    public class ReporterGroupConfig
    {
        [DataMember(Name = "reporterGroup")]
        [ConfigurationSetting("ReporterGroupConfig.ReporterGroup")]
        public string ReporterGroup { get; set; }

        [DataMember(Name = "isLdap")]
        [ConfigurationSetting("ReporterGroupConfig.IsLdap")]
        public bool IsLdap { get; set; }
    }
}

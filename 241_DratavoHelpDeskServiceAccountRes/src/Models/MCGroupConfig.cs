using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Account.RestApi
{
    /// <summary>
    /// The MC user groups whose members are a group's administrators and technicians, and the MC group of the
    /// system administrators.
    /// </summary>
    [DataContract]
    public class MCGroupConfig
    {
        [DataMember(Name = "administrator")]
        [ConfigurationSetting(nameof(MCGroupConfig) + "." + nameof(Administrator), IsGroupSetting = true)]
        public string Administrator { get; set; }

        [DataMember(Name = "technician")]
        [ConfigurationSetting(nameof(MCGroupConfig) + "." + nameof(Technician), IsGroupSetting = true)]
        public string Technician { get; set; }

        [DataMember(Name = "systemAdministrator")]
        [ConfigurationSetting(nameof(MCGroupConfig) + "." + nameof(SystemAdministrator))]
        public string SystemAdministrator { get; set; }
    }
}

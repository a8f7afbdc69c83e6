using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Account.RestApi
{
    /// <summary>
    /// Whether users log on with their MC user name and password here (grant type per tenant domain).
    /// </summary>
    [DataContract]
    public class NativeLogOnConfig
    {
        [DataMember(Name = "enabled")]
        [ConfigurationSetting(nameof(NativeLogOnConfig) + "." + nameof(Enabled))]
        public bool Enabled { get; set; }
    }
}

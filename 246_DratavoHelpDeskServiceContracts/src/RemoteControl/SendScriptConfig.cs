/*
 * Carries one group setting, a flag named for hiding Send Script from non-administrators,
 * serialized under the same name as its configuration key.
 */
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.RemoteControl
{
    [DataContract]
    public class SendScriptConfig
    {
        [ConfigurationSetting("isSendScriptHiddenForNonAdministrators", IsGroupSetting = true)]
        [DataMember(Name = "isSendScriptHiddenForNonAdministrators")]
        public bool IsSendScriptHiddenForNonAdministrators
        {
            get;
            set;
        }
    }
}

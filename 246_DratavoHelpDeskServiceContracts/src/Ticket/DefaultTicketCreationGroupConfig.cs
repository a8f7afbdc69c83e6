/*
 * Carries the id of the default ticket-creation group. Its ConfigurationSetting is not marked
 * IsGroupSetting, unlike the other settings classes.
 */
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    [DataContract]
    public class DefaultTicketCreationGroupConfig
    {
        [DataMember(Name = "defaultTicketCreationGroupId")]
        [ConfigurationSetting("DefaultTicketCreationGroupConfig.GroupId")]
        public int DefaultTicketCreationGroupId
        {
            get;
            set;
        }
    }
}

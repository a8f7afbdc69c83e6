/*
 * Pairs a support request id with the public id of the user it is assigned to.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class AssignInvitationMessage
    {
        [DataMember(Name = "supportRequestId")]
        public Guid SupportRequestId { get; set; }

        [DataMember(Name = "assigneePublicId")]
        public Guid AssigneePublicId { get; set; }
    }
}

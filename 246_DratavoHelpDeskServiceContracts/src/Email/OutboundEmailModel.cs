namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An e-mail to send from a ticket: recipients, body, attachment activities and the outbound e-mail activity it is
    /// recorded as.
    /// </summary>
    [DataContract]
    public class OutboundEmailModel
    {
        [DataMember(Name = "activityId")]
        public int? ActivityId { get; set; }

        [DataMember(Name = "recipients")]
        public List<RecipientEmailAddressModel> Recipients { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "attachmentActivityIds")]
        public IEnumerable<int> AttachmentActivityIds { get; set; }
    }
}

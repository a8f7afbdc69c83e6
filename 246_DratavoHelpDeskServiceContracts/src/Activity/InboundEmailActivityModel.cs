namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An e-mail received for a ticket: its subject, body, state and the user ids of its recipients.
    /// </summary>
    [DataContract]
    public class InboundEmailActivityModel : ActivityModel
    {
        public InboundEmailActivityModel()
        {
            ActivityType = "inboundemail";
        }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "isHtml")]
        public bool IsHtml { get; set; }

        [DataMember(Name = "recipientIds")]
        public IEnumerable<int> RecipientIds { get; set; }

        [DataMember(Name = "recipientCCIds")]
        public IEnumerable<int> RecipientCCIds { get; set; }
    }
}

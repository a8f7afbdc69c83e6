namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An e-mail sent from a ticket: its body, its state ("draft", "sending", ...) and the user ids of its recipients.
    /// </summary>
    [DataContract]
    public class OutboundEmailActivityModel : ActivityModel
    {
        public OutboundEmailActivityModel()
        {
            ActivityType = "outboundemail";
        }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "isInternal")]
        public bool IsInternal { get; set; }

        [DataMember(Name = "recipientIds")]
        public IEnumerable<int> RecipientIds { get; set; }

        [DataMember(Name = "recipientCCIds")]
        public IEnumerable<int> RecipientCCIds { get; set; }
    }
}

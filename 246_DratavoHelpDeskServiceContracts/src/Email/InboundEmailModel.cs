namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Service.Contracts.Attachment;

    /// <summary>
    /// An e-mail the e-mail service received for a group: sender, recipients, subject, body and the stored attachments.
    /// </summary>
    [DataContract]
    public class InboundEmailModel
    {
        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }

        [DataMember(Name = "sender")]
        public EmailAddressModel Sender { get; set; }

        [DataMember(Name = "recipients")]
        public List<RecipientEmailAddressModel> Recipients { get; set; }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "isHtml")]
        public bool IsHtml { get; set; }

        [DataMember(Name = "attachments")]
        public List<AttachmentModel> Attachments { get; set; }
    }
}

namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Service.Contracts.Activity;

    /// <summary>
    /// A notification e-mail: the notification (template) to send, the recipients' addresses, the values the template
    /// fills in (as JSON) and, optionally, the ticket's activity history.
    /// </summary>
    [DataContract]
    public class NotificationEmailModel
    {
        [DataMember(Name = "notificationName")]
        public string NotificationName { get; set; }

        [DataMember(Name = "recipients")]
        public IEnumerable<string> Recipients { get; set; }

        [DataMember(Name = "valueObject")]
        public string ValueObject { get; set; }

        [DataMember(Name = "activities")]
        public IEnumerable<ActivityModel> Activities { get; set; }
    }
}

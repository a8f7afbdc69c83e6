namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An entry of an activity stream.
    /// </summary>
    [DataContract]
    public class ActivityModel
    {
        [DataMember(Name = "activityId")]
        public int? ActivityId { get; set; }

        [DataMember(Name = "activityType")]
        public string ActivityType { get; set; }

        [DataMember(Name = "creationUserId")]
        public int? CreationUserId { get; set; }

        [DataMember(Name = "creationDate")]
        public DateTime CreationDate { get; set; }

        [DataMember(Name = "parentActivityId")]
        public int? ParentActivityId { get; set; }
    }
}

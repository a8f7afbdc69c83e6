namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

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

        [DataMember(Name = "activityName")]
        public string ActivityName { get; set; }

        [DataMember(Name = "childActivities")]
        public IEnumerable<ActivityModel> ChildActivities { get; set; }

        [DataMember(Name = "isUpdateable")]
        public bool IsUpdateable { get; set; } = true;

        /// <summary>
        /// The members of a kind of activity that a plain <see cref="ActivityModel"/> was read without.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }

        /// <summary>
        /// The model class of each kind of activity, by <see cref="ActivityType"/>.
        /// </summary>
        private static readonly IDictionary<string, Type> ActivityTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "ticket", typeof(TicketActivityModel) },
            { "attachment", typeof(AttachmentActivityModel) },
            { "remotecontrol", typeof(RemoteControlActivityModel) },
            { "note", typeof(NoteActivityModel) },
            { "outboundemail", typeof(OutboundEmailActivityModel) },
            { "inboundemail", typeof(InboundEmailActivityModel) },
            { "devicecapture", typeof(DeviceCaptureActivityModel) }
        };

        /// <summary>
        /// Copies the members common to every activity from <paramref name="generalActivity"/>.
        /// </summary>
        public void SetValues(ActivityModel generalActivity)
        {
            if (generalActivity == null)
            {
                throw new ArgumentNullException(nameof(generalActivity));
            }

            ActivityId = generalActivity.ActivityId;
            ActivityType = generalActivity.ActivityType;
            CreationUserId = generalActivity.CreationUserId;
            CreationDate = generalActivity.CreationDate;
            ParentActivityId = generalActivity.ParentActivityId;
            ActivityName = generalActivity.ActivityName;
            ChildActivities = generalActivity.ChildActivities;
            IsUpdateable = generalActivity.IsUpdateable;
        }

        /// <summary>
        /// This activity as the model class of its kind (a plain model read from JSON becomes, e.g., a
        /// <see cref="NoteActivityModel"/>); an activity already of its class, or of an unknown kind, is returned as it is.
        /// </summary>
        public ActivityModel ToInternalModel()
        {
            Type modelType;
            if (ActivityType == null || !ActivityTypes.TryGetValue(ActivityType, out modelType) || modelType.IsInstanceOfType(this))
            {
                return this;
            }

            return (ActivityModel)JObject.FromObject(this).ToObject(modelType);
        }
    }
}

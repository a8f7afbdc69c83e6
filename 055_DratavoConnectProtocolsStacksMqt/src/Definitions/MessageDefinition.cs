using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// KnownType lets data contract serializers resolve the derived definition types.
    /// </summary>
    [KnownType(typeof(PublishDefinition))]
    [KnownType(typeof(NotifyDefinition))]
    [KnownType(typeof(SubscribeDefinition))]
    [KnownType(typeof(ObserveDefinition))]
    [KnownType(typeof(CancelObserveDefinition))]
    [JsonDerivedType(typeof(PublishDefinition), nameof(MessageType.Publish))]
    [JsonDerivedType(typeof(NotifyDefinition), nameof(MessageType.Notify))]
    [JsonDerivedType(typeof(SubscribeDefinition), nameof(MessageType.Subscribe))]
    [JsonDerivedType(typeof(ObserveDefinition), nameof(MessageType.Observe))]
    [JsonDerivedType(typeof(CancelObserveDefinition), nameof(MessageType.CancelObserve))]
    public abstract class MessageDefinition
    {
        /// <summary>
        /// Extract to local variables
        /// This is used to extract parameters from the Notify appender/message response payload.
        /// Currently only the direct children of the response payload is iterated.
        /// </summary>
        public Dictionary<string, string> ETLParams { get; set; }

        public string ContentType { get; set; } = "application/json";

        public MessageType MessageType { get; set; }

        public string Name { get; set; }

        public virtual int QOS { get; set; } = 1;

        /// <summary>
        /// Topic params are shared between modes and appenders/devices.
        /// The same topic params should not be defined with different values
        /// in different modes/appenders/devices with a shared topic, 
        /// otherwise undesired behavior may occur.
        /// </summary>
        public Dictionary<string, string> TopicParams { get; set; }

        public string TopicTemplate { get; set; }

        /// <summary>
        /// Null equals only null. Except compares key and value pairs, so the same keys with
        /// different values are unequal.
        /// </summary>
        protected bool DictsEqual(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            //If objects are the same, they are equal
            if (dict1 == null || dict2 == null)
            {
                return dict1 == dict2;
            }

            //Otherwise, if they have different sizes, they aren't equal
            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            // If a value is not found in the other dictionary, then they can't be equal
            if (dict1.Except(dict2).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares configuration fields only. Derived definitions add their own checks on top of
        /// this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is MessageDefinition objMD))
            {
                return false;
            }

            if (objMD.Name != Name)
            {
                return false;
            }

            if (objMD.MessageType != MessageType)
            {
                return false;
            }

            if (objMD.QOS != QOS)
            {
                return false;
            }

            if (objMD.TopicTemplate != TopicTemplate)
            {
                return false;
            }

            if (objMD.ContentType != ContentType)
            {
                return false;
            }

            if (!DictsEqual(objMD.TopicParams, TopicParams))
            {
                return false;
            }

            if (!DictsEqual(objMD.ETLParams, ETLParams))
            {
                return false;
            }

            return true;
        }
    }
}

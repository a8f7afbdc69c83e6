/*
 * Abstract base for named MQTT message definitions, holding the topic template and its parameters,
 * QoS, content type and ETL parameters. Subclasses set MessageType in their constructors. Equality
 * is by value: Equals compares the scalar fields and then the two dictionaries through DictsEqual.
 * Overrides in subclasses call this Equals first and then add their own fields.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    // This is a base class only, but serializers need to know the subclasses and hence the list
    [KnownType(typeof(PublishDefinition))]
    [KnownType(typeof(NotifyDefinition))]
    [KnownType(typeof(SubscribeDefinition))]
    [KnownType(typeof(ObserveDefinition))]
    [KnownType(typeof(CancelObserveDefinition))]
    public abstract class MessageDefinition
    {
        protected MessageDefinition()
        {
        }

        /// <summary>
        /// Defaults to JSON. Equals compares it, so two definitions that differ only in content
        /// type are not equal.
        /// </summary>
        public string ContentType { get; set; } = "application/json";

        public Dictionary<string, string> ETLParams { get; set; }

        public MessageType MessageType { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Virtual so that PublishDefinition can override it with a different default. Every read
        /// goes through the most derived property.
        /// </summary>
        public virtual int QOS { get; set; } = 1;

        public Dictionary<string, string> TopicParams { get; set; }

        public string TopicTemplate { get; set; }

        /// <summary>
        /// Two nulls compare equal, and one null against a non-null dictionary compares unequal.
        /// Otherwise the counts must match and every key/value pair of dict1 must be in dict2. For
        /// example, {a:1} against {a:2} leaves (a,1) after Except, so the result is false.
        /// </summary>
        protected bool DictsEqual(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            if (dict1 == null || dict2 == null)
            {
                return dict1 == dict2;
            }

            return dict1.Count == dict2.Count && !dict1.Except(dict2).Any();
        }

        /// <summary>
        /// Any field that differs returns false at once. Derived Equals methods rely on this
        /// returning false for anything that is not a MessageDefinition.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is not MessageDefinition)
            {
                return false;
            }

            var item = (MessageDefinition)obj;
            if (item.Name != Name)
            {
                return false;
            }

            if (item.MessageType != MessageType)
            {
                return false;
            }

            if (item.QOS != QOS)
            {
                return false;
            }

            if (item.TopicTemplate != TopicTemplate)
            {
                return false;
            }

            if (item.ContentType != ContentType)
            {
                return false;
            }

            if (!DictsEqual(item.TopicParams, TopicParams))
            {
                return false;
            }

            if (!DictsEqual(item.ETLParams, ETLParams))
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Describes a subscription message whose settings are XML-serializable, plus two runtime-only
 * lookup collections that are not serialized. Equality is layered. Compare first checks the base
 * definition, then the flags AutoSubscribe, AlertsSubsctiption and Retained. Equals adds an
 * ordered comparison of notifications and an unordered comparison of alert ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class SubscribeDefinition : MessageDefinition
    {
        public SubscribeDefinition()
        {
            MessageType = MessageType.Subscribe;
        }

        public bool AutoSubscribe { get; set; }
        public bool AlertsSubsctiption { get; set; }
        public bool ClusterSubscription { get; set; }
        public bool ResponseSubscription { get; set; }
        public List<string> Notifications { get; set; }
        public bool Retained { get; set; }

        /// <summary>
        /// Starts empty rather than null, though a caller can still assign null.
        /// </summary>
        public HashSet<string> AlertIdFilter { get; set; } = new();

        /// <summary>
        /// Both runtime collections are get-only, so each object keeps one instance that callers
        /// fill in place.
        /// </summary>
        [XmlIgnore]
        public HashSet<string> AllNotifyDefinitionMessageTagPaths { get; } = new();

        [XmlIgnore]
        public Dictionary<string, NotifyDefinition> MessageTagsToNotifyDefinitions { get; } = new();

        public bool Compare(SubscribeDefinition def)
        {
            if (!base.Equals(def))
            {
                return false;
            }

            if (def.AutoSubscribe != AutoSubscribe)
            {
                return false;
            }

            if (def.AlertsSubsctiption != AlertsSubsctiption)
            {
                return false;
            }

            if (def.Retained != Retained)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is not SubscribeDefinition)
            {
                return false;
            }

            var cmpObj = (SubscribeDefinition)obj;

            // Notifications must match in order, so ["a","b"] differs from ["b","a"].
            return Compare(cmpObj) && Notifications.SequenceEqual(cmpObj.Notifications) && AlertIdFiltersMatch(cmpObj);
        }

        /// <summary>
        /// Two null filters match, and a single null fails. Otherwise the check ignores order and
        /// duplicates, so {"x","y"} equals {"y","x"}.
        /// </summary>
        private bool AlertIdFiltersMatch(SubscribeDefinition def) {
            if (def.AlertIdFilter == null && AlertIdFilter == null) {
                return true;
            }
        
            if (def.AlertIdFilter == null || AlertIdFilter == null) {
                return false;
            }

            if (ReferenceEquals(def.AlertIdFilter, AlertIdFilter)) {
                return true;
            }

            return def.AlertIdFilter.SetEquals(AlertIdFilter);
        }
    }
}

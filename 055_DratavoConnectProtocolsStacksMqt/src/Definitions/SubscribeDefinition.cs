using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public class SubscribeDefinition : MessageDefinition
    {
        public bool AutoSubscribe { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the message subscription relates to alerts.
        /// </summary>
        public bool AlertsSubsctiption { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the message subscription relates cluster notifications.
        /// </summary>
        public bool ClusterSubscription { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the message subscription relates to responses.
        /// </summary>
        public bool ResponseSubscription { get; set; }
        /// <summary>
        /// List only messages which's tag path contain all persented notificatios.
        /// </summary>
        public List<string> Notifications { get; set; }
        /// <summary>
        /// Gets a set of message tag paths to notify definitions.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public HashSet<string> AllNotifyDefinitionMessageTagPaths { get; } = new HashSet<string>();
        /// <summary>
        /// Gets a dictionary of message tag paths to notify definitions.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, NotifyDefinition> MessageTagsToNotifyDefinitions { get; } = new Dictionary<string, NotifyDefinition>();
        /// <summary>
        /// Determines a value indicating whether the subscription is required to receive retained messages.
        /// </summary>
        public bool Retained { get; set; }
        /// <summary>
        /// Intended for alert listening only. 
        /// If set, alert will be added to the cache only if the alert id is in the filter.
        /// </summary>
        public HashSet<string> AlertIdFilter { get; set; } = new HashSet<string>();

        public SubscribeDefinition()
        {
            MessageType = MessageType.Subscribe;
        }

        /// <summary>
        /// Compares the base fields plus AutoSubscribe, AlertsSubsctiption and Retained;
        /// Notifications and AlertIdFilter are left to Equals.
        /// </summary>
        public bool Compare(SubscribeDefinition def)
        {
            // A null argument passes straight to the base comparison; the later reads of def
            // assume the base returns false for null.
            bool mainCheck = base.Equals(def);
            if (!mainCheck)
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

        public override bool Equals(object? obj)
        {
            if (obj is not SubscribeDefinition)
            {
                return false;
            }
            SubscribeDefinition def = (SubscribeDefinition)obj;
            // Notifications match when both are the same list or both null, or when both hold the
            // same items in the same order; a null list never equals an empty one.
            return Compare(def) && (Notifications == def.Notifications || (Notifications != null && def.Notifications != null && Notifications.SequenceEqual(def.Notifications))) && AlertIdFiltersMatch(def);
        }

        /// <summary>
        /// Treats the filters as sets, so order is ignored; two nulls match, while one null and one
        /// empty set do not.
        /// </summary>
        private bool AlertIdFiltersMatch(SubscribeDefinition def)
        {
            if (def.AlertIdFilter == null && AlertIdFilter == null)
            {
                return true;
            }
            if (def.AlertIdFilter == null || AlertIdFilter == null)
            {
                return false;
            }
            // Same instance short-circuits before the element-by-element set comparison.
            if (ReferenceEquals(def.AlertIdFilter, AlertIdFilter))
            {
                return true;
            }
            return def.AlertIdFilter.SetEquals(AlertIdFilter);
        }
    }
}

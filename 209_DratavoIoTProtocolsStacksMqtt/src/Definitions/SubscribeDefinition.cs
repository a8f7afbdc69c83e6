/*
 * Subscription definition typed as Subscribe, with flags for automatic subscription, alerts and
 * retained messages, plus a list of notification strings.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    public class SubscribeDefinition : MessageDefinition
    {
        public SubscribeDefinition()
        {
            MessageType = MessageType.Subscribe;
        }

        public bool AutoSubscribe { get; set; }
        public bool AlertsSubsctiption { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless assigned.
        /// </summary>
        public List<string> Notifications { get; set; }
        public bool Retained { get; set; }
    }
}

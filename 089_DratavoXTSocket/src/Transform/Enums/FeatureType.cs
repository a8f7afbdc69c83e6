using System.Diagnostics.CodeAnalysis;

namespace Dratavo.XTSocket.Transform.Enums
{
    /// <summary>
    /// Defines the possible values of the featureType field  
    /// </summary> 
    public enum FeatureType   
    {
        /// <summary>
        /// HEADING provides a divider between sections within a flat schema.
        /// </summary>
        HEADING = -1,
        /// <summary>
        /// POLL informs the client that a poll is required to retrieve this data.
        /// This is the default mode for read only data.
        /// </summary>
        POLL = 0,
        /// <summary>
        /// EVENT (used to be alert) informs the client that data is broadcasted on a regular interval.
        /// The developer did not associate a value to this feature but did implement an event emitter.
        /// The contract flow for the message is:
        /// 1) [Client] -\> requests subscription to the event with a valid topic
        /// 2) [Host]2 -\> responds to successful subscription (XTSResponse with callback id)
        /// 3) [Host] -\> publishes message to subscriber
        /// </summary>
        EVENT = 50,
        /// <summary>
        /// Value 51 sits next to EVENT and matches TopicType.FEATURE_PLUGIN_EVENT; keep the two
        /// enums in step.
        /// </summary>
        FEATURE_PLUGIN_EVENT = 51
    }
}

/*
 * Base for poll-style features. StartEvent and StopEvent are sealed to throw, so subclasses supply
 * only the data hooks.
 */
using Dratavo.XTSocket.Transform.Models;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>
    /// Base class used for XT plugins.
    /// </summary>
    public abstract class IPollFeature: IFeature
    {
        public sealed override void StartEvent(List<string> features)
        {
            // Thrown when SubscriptionController holds a poll feature and a subscription change
            // adds a key.
            throw new NotImplementedException("StartEvent is available only for event features (IEventFeature).");
        }

        public sealed override void StopEvent(List<string> features)
        {
            throw new NotImplementedException("StopEvent is available only for event features (IEventFeature).");
        }
    }
}

/*
 * Base for event-style features. It seals the three poll hooks to throw NotImplementedException,
 * leaving StartEvent and StopEvent to subclasses.
 */
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>
    /// Base class use for XT events.
    /// </summary>
    public abstract class IEventFeature: IFeature
    {
        public sealed override void OnPreGetData()
        {
            throw new NotImplementedException("OnPreGetData is available only for poll features (IPollFeature).");
        }

        /// <summary>
        /// Any collector that calls GetData on an event feature receives this exception from
        /// OnExecute.
        /// </summary>
        public sealed override object GetData(Request request)
        {
            throw new NotImplementedException("GetData is available only for poll features (IPollFeature).");
        }

        public sealed override void OnPostGetData()
        {
            throw new NotImplementedException("OnPostGetData is available only for poll features (IPollFeature).");
        }
    }
}

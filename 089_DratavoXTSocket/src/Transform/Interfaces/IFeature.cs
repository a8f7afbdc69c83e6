using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>
    /// Base for both feature kinds. Concrete features derive from IPollFeature or IEventFeature,
    /// and each of those seals the other kind's members to throw.
    /// </summary>
    public abstract class IFeature
    {
        /// <summary>
        /// SubscriptionController passes only keys that just gained their first subscriber.
        /// StopEvent gets only keys that just lost their last one. Neither is called with an empty
        /// list.
        /// </summary>
        public abstract void StartEvent(List<string> features);
        public abstract void StopEvent(List<string> features);
        /// <summary>
        /// Method called each time before GetData occurred. Provide ability to perform required actions.
        /// </summary>
        public abstract void OnPreGetData();
        public abstract object GetData(Request request);
        /// <summary>
        /// Method called each time after GetData occurred. Provide ability to perform required actions.
        /// </summary>
        public abstract void OnPostGetData();

        /// <summary>
        /// Initialize plugin with Info parameters that the agent provides.
        /// </summary>
        /// <param name="parameters">
        /// Contains transformed dictionary from .ini file given by the client and adds the PluginHostApplication,
        /// PluginHostApplicationCommandLine and PluginHostApplicationRestart parameters.
        /// </param>
        /// <returns>Result of Init operation</returns>
        public virtual bool Init(JObject parameters)
        {
            // Throws unless a subclass overrides it.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Collect information about plugin. Information represents as dictionary, where key is request and value is status.
        /// Status: true - inspected via request param.
        /// false - skipped request param.
        /// </summary>
        public virtual JObject GetInfo(List<Request> attributes)
        {
            // The default returns an empty object, so InfoCollector returns "{}" for features that
            // do not override this.
            return new JObject();
        }

        /// <summary>
        /// Method called each time new connection established. Can be used for logging.
        /// </summary>
        // ReSharper disable once UnusedParameter.Global
        public virtual void OnConnected(string name)
        {

        }

        /// <summary>
        /// Method called each time new messages received. 
        /// </summary>
        // ReSharper disable once UnusedParameter.Global
        // ReSharper disable once UnusedParameter.Global
        public virtual void OnMessageReceived(string from, string message)
        {

        }

        /// <summary>
        /// Method called each time connection closed. Can be used for logging.
        /// </summary>
        // ReSharper disable once UnusedParameter.Global
        public virtual void OnDisconnected(string name)
        {

        }
    }
}

/*
 * Extension that adds a sequence of service behaviors to a host's description. A null sequence is
 * ignored, and a null host is rejected.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public static class ServiceHostExtensions
    {
        #region Methods

        public static void AddServiceBehaviors(this ServiceHost serviceHost, IEnumerable<IServiceBehavior> behaviors)
        {
            Guard.ArgumentNotNull(serviceHost, () => serviceHost);

            if (behaviors == null)
            {
                return;
            }

            foreach (var behavior in behaviors)
            {
                // The description's behavior collection is keyed by type, so adding two behaviors
                // of the same type throws.
                serviceHost.Description.Behaviors.Add(behavior);
            }
        }

        #endregion
    }
}

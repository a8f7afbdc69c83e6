/*
 * Makes a WCF service take its instances from a supplied IInstanceProvider, given directly or
 * built from a factory delegate. Only ApplyDispatchBehavior does work. It installs the same
 * provider on every non-system endpoint of every channel dispatcher when the host applies
 * behaviors.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public class ServiceInstanceBehavior : IServiceBehavior
    {
        #region Fields

        private readonly IInstanceProvider _instanceProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Wraps the delegate in a FactoryInstanceProvider, so both constructors end with a single
        /// stored provider.
        /// </summary>
        public ServiceInstanceBehavior(Func<object> instanceFactory)
            : this(new FactoryInstanceProvider(instanceFactory))
        {
        }

        public ServiceInstanceBehavior(IInstanceProvider instanceProvider)
        {
            if (instanceProvider == null)
            {
                throw new ArgumentNullException("instanceProvider");
            }

            _instanceProvider = instanceProvider;
        }

        #endregion

        #region Methods

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var dispatcher in serviceHostBase.ChannelDispatchers.Cast<ChannelDispatcher>())
            {
                foreach (var endpointDispatcher in dispatcher.Endpoints)
                {
                    // System endpoints are skipped so they keep their own instance handling. Every
                    // other endpoint shares this one provider object.
                    if (!endpointDispatcher.IsSystemEndpoint)
                    {
                        endpointDispatcher.DispatchRuntime.InstanceProvider = _instanceProvider;
                    }
                }
            }
        }

        #endregion
    }
}

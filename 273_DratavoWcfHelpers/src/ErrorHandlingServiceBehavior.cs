using CoreWCF.Description;
using CoreWCF.Dispatcher;
using System;

namespace Dratavo.WcfHelpers
{
    /// <summary>
    /// Attaches one shared error handler instance to every channel dispatcher of the host, so all
    /// endpoints report errors through the same handler.
    /// </summary>
    public class ErrorHandlingServiceBehavior : IServiceBehavior
    {
        IErrorHandler _errorHandler;

        public ErrorHandlingServiceBehavior(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void AddBindingParameters(CoreWCF.Description.ServiceDescription serviceDescription, CoreWCF.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, CoreWCF.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, CoreWCF.ServiceHostBase serviceHostBase)
        {
            if (serviceHostBase == null)
            {
                throw new ArgumentNullException("serviceHostBase");
            }
            // Each dispatcher is cast to ChannelDispatcher, so any other dispatcher type in the
            // collection throws InvalidCastException here.
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)channelDispatcherBase).ErrorHandlers.Add(_errorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, CoreWCF.ServiceHostBase serviceHostBase)
        {
        }
    }
}

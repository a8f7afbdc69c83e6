/*
 * A WCF service behavior that adds one supplied IErrorHandler to the error handlers of the service
 * host's channel dispatchers when dispatch behaviors are applied. The binding-parameter and
 * validation hooks are empty, so ApplyDispatchBehavior is the only place this behavior has an
 * effect.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System;

namespace Dratavo.WcfHelpers
{
    public class ErrorHandlingServiceBehavior : IServiceBehavior
    {
        IErrorHandler _errorHandler;

        public ErrorHandlingServiceBehavior(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            if (serviceHostBase == null)
            {
                throw new ArgumentNullException("serviceHostBase");
            }
            // Each dispatcher is cast to ChannelDispatcher to reach its ErrorHandlers list, and
            // the same handler instance is added to every one, so one handler is shared by all
            // endpoints of the host.
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)channelDispatcherBase).ErrorHandlers.Add(_errorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }
    }
}

/*
 * Static helpers for WCF endpoints, clients, service behaviors and web bindings, used when
 * endpoints are assembled by hand rather than from a ServiceConfiguration. The web binding helpers
 * route request bodies through RawContentTypeMapper.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Dratavo.Utilities.Networking;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public static class ServiceFactory
    {
        #region Methods

        /// <summary>
        /// The contract description is read from TContract's type, and the URI is wrapped in an
        /// EndpointAddress.
        /// </summary>
        public static ServiceEndpoint CreateEndpoint<TContract>(Binding binding, Uri address)
        {
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(TContract)), binding, new EndpointAddress(address));
        }

        public static ServiceEndpoint CreateEndpoint(Type contractType, Binding binding, Uri address)
        {
            return new ServiceEndpoint(ContractDescription.GetContract(contractType), binding, new EndpointAddress(address));
        }

        public static IDisposableServiceClient<TServiceContract> CreateEndpointClient<TServiceContract>(ServiceEndpoint endpoint)
        {
            Guard.ArgumentNotNull(endpoint, () => endpoint);
            // The client receives a delegate rather than a factory. Each call of the delegate
            // builds a new ChannelFactory for the same endpoint.
            return new DisposableServiceClient<TServiceContract>(() => new ChannelFactory<TServiceContract>(endpoint));
        }

        /// <summary>
        /// Returns a new list each call with two behaviors: one that supplies service instances
        /// from instanceProvider, and one built around exceptionHandler. The lambda adapts
        /// Func&lt;TContract&gt; to the Func&lt;object&gt; that ServiceInstanceBehavior expects.
        /// </summary>
        public static List<IServiceBehavior> GetStandardServiceBehaviors<TContract>(Func<TContract> instanceProvider, Action<Exception> exceptionHandler)
        {
            Guard.ArgumentNotNull(instanceProvider, () => instanceProvider);
            Guard.ArgumentNotNull(exceptionHandler, () => exceptionHandler);

            return new List<IServiceBehavior>
            {
                new ServiceInstanceBehavior(() => instanceProvider()),
                new ErrorHandlerBehavior(exceptionHandler)
            };
        }

        public static Binding CreateWebHttpsBinding()
        {
            return CreateWebHttpBinding(WebHttpSecurityMode.Transport);
        }

        public static Binding CreateWebHttpBinding()
        {
            return CreateWebHttpBinding(WebHttpSecurityMode.None);
        }

        private static Binding CreateWebHttpBinding(WebHttpSecurityMode webHttpSecurityMode)
        {
            // Wrapping the WebHttpBinding in a CustomBinding exposes its binding elements, so the
            // encoder can be reconfigured below. Client credentials are turned off in both
            // security modes.
            var binding = new CustomBinding(new WebHttpBinding(webHttpSecurityMode)
            {
                Security =
                {
                    Transport =
                    {
                        ClientCredentialType = HttpClientCredentialType.None
                    }
                }
            });

            // The mapper is installed on the web message encoding element. From then on, XML, JSON
            // or raw handling is chosen from the content type string.
            var webMessageEncodingBindingElement = binding.Elements.Find<WebMessageEncodingBindingElement>();
            webMessageEncodingBindingElement.ContentTypeMapper = new RawContentTypeMapper();

            return binding;
        }

        #endregion
    }
}

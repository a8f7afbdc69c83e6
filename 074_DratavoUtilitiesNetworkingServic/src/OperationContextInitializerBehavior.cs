/*
 * Adds call context initializers to every operation that a service endpoint dispatches, and does
 * nothing on the client side. The factories passed to the constructor are called once for each
 * operation when the dispatch behavior is applied. Each operation therefore gets its own fresh
 * initializer instances rather than shared ones.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public class OperationContextInitializerBehavior : IEndpointBehavior
    {
        #region Fields

        /// <summary>
        /// The sequence is enumerated again for every dispatch operation. A lazily evaluated
        /// sequence is re-run each time.
        /// </summary>
        private readonly IEnumerable<Func<ICallContextInitializer>> _callContextInitializers;

        #endregion

        #region Constructors

        public OperationContextInitializerBehavior(IEnumerable<Func<ICallContextInitializer>> callContextInitializers)
        {
            Guard.ArgumentNotNull(callContextInitializers, () => callContextInitializers);
            _callContextInitializers = callContextInitializers;
        }

        #endregion

        #region Methods

        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// With three operations and two factories, six initializers are created, two per
        /// operation, added in factory order. An endpoint with no operations adds nothing.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (var dispatchOperation in endpointDispatcher.DispatchRuntime.Operations)
            {
                foreach (var callContextInitializer in _callContextInitializers)
                {
                    dispatchOperation.CallContextInitializers.Add(callContextInitializer());
                }
            }
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}

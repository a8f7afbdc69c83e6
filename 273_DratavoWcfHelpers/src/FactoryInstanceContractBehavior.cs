/*
 * A WCF contract behavior that replaces the dispatch runtime's instance provider with a
 * FactoryInstanceProvider built from its two delegates, so caller code creates and releases the
 * service objects instead of WCF. It only acts on the service side, because the client,
 * binding-parameter and validation hooks are empty.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System;

namespace Dratavo.WcfHelpers
{
    public class FactoryInstanceContractBehavior : IContractBehavior
    {
        Func<Type, System.ServiceModel.Channels.Message, object> _getInstance;
        Action<object> _releaseInstance;

        public FactoryInstanceContractBehavior(Func<Type, System.ServiceModel.Channels.Message, object> getInstance, Action<object> releaseInstance)
        {
            if (getInstance == null)
            {
                throw new ArgumentNullException("getInstance");
            }
            _getInstance = getInstance;
            // The release delegate may be null, and the provider then does nothing on release.
            _releaseInstance = releaseInstance;
        }

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            if (dispatchRuntime == null)
            {
                throw new ArgumentNullException("dispatchRuntime");
            }
            // Each call builds a new provider, but every provider wraps the same two delegates.
            dispatchRuntime.InstanceProvider = new FactoryInstanceProvider(_getInstance, _releaseInstance);
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}

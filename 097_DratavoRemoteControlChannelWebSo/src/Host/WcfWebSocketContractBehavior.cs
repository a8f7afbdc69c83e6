/*
 * Swaps a contract's dispatch-side instance provider for the one passed in, so WCF asks that
 * provider for service objects instead of constructing them itself. The three hooks besides
 * ApplyDispatchBehavior are left empty.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dratavo.RemoteControl.Channel.WebSocket.Host
{
    internal class WcfWebSocketContractBehavior : IContractBehavior
    {
        private readonly IInstanceProvider _instanceProvider;

        public WcfWebSocketContractBehavior(IInstanceProvider instanceProvider)
        {
            if (instanceProvider == null)
            {
                throw new ArgumentNullException("instanceProvider");
            }

            _instanceProvider = instanceProvider;
        }

        public void AddBindingParameters(ContractDescription description, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription description, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// WCF calls this while the host opens. From then on, each new service instance for the
        /// contract comes from _instanceProvider.
        /// </summary>
        public void ApplyDispatchBehavior(ContractDescription description, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            if (dispatchRuntime == null)
            {
                throw new ArgumentNullException("dispatchRuntime");
            }

            dispatchRuntime.InstanceProvider = _instanceProvider;
        }

        public void Validate(ContractDescription description, ServiceEndpoint endpoint)
        {
        }
    }
}

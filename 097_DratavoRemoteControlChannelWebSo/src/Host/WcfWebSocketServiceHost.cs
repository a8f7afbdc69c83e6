/*
 * Adds a WcfWebSocketContractBehavior, holding a router-bound instance provider, to every contract
 * that the service type implements.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Dratavo.RemoteControl.Server.Core;

namespace Dratavo.RemoteControl.Channel.WebSocket.Host
{
    public class WcfWebSocketServiceHost : ServiceHost
    {
        public WcfWebSocketServiceHost(IMessageRouter router, Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses)
        {
            if (router == null)
            {
                throw new ArgumentNullException("router");
            }

            // The base constructor fills ImplementedContracts from serviceType, so the loop covers
            // each contract, and each one gets its own provider.
            foreach (var cd in ImplementedContracts.Values)
            {
                var requestBehavior = new WcfWebSocketContractBehavior(new WcfWebSocketInstanceProvider(router));
                cd.Behaviors.Add(requestBehavior);
            }
        }
    }
}

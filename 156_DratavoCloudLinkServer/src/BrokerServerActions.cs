/*
 * Keeps a table of remote actions, each keyed by a name built from a service-method expression.
 * Each entry deserializes the request message, gets the service from the service provider, runs
 * the registered delegate and wraps the result in a response message. AddAction registers entries
 * and TryGetAction looks them up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Google.Protobuf;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.NetCore.X509.Abstractions;

namespace Dratavo.CloudLink.Server
{
    /// <summary>
    /// List of remote action supported by the broker
    /// </summary>
    public class BrokerServerActions
    {
        /// <summary>
        /// The key is the name RemoteAction.GetName builds from the registration expression, and
        /// the value turns a request message into a response message.
        /// </summary>
        private readonly Dictionary<string, Func<ICloudLinkAgentBinarySerializer, IServiceProvider, ProtoMessage, Task<ProtoMessage>>> _remoteActions =
              new Dictionary<string, Func<ICloudLinkAgentBinarySerializer, IServiceProvider, ProtoMessage, Task<ProtoMessage>>>();

        /// <summary>
        /// Gets an action
        /// </summary>
        public  bool TryGetAction(string key, out Func<ICloudLinkAgentBinarySerializer, IServiceProvider, ProtoMessage, Task<ProtoMessage>> action)
        {
            return _remoteActions.TryGetValue(key, out action);
        }

        /// <summary>
        /// Adds an action
        /// </summary>
        public async void AddAction<TService, TRequest, TResponse>(Expression<Func<TService, Func<TRequest, TResponse>>> expression, Func<TService, TRequest, TResponse> action)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each action name can
            // be registered only once.
            _remoteActions.Add(RemoteAction.GetName(expression),
                async (serializer, sp, request) => await GetResponse(serializer, sp, request, action).ConfigureAwait(false));
        }

        /// <summary>
        /// Gets the response
        /// </summary>
        private static async Task<ProtoMessage> GetResponse<TService, TRequest, TResponse>(ICloudLinkAgentBinarySerializer serializer, IServiceProvider serviceProvider, ProtoMessage requestMessage, Func<TService, TRequest, TResponse> action)
        {
            // Deserialize returns a pair: Item1 is the request envelope, and Item2 is passed back
            // into Serialize so the reply uses the same certificate setting.
            var request = serializer.Deserialize(typeof(TransportRequest<TRequest>), requestMessage.Payload.ToByteArray(), requestMessage.Attributes);
            var encryptedCertificateUsed = request.Item2;
            var service = serviceProvider.GetService(typeof(TService));
            object response = null;

            // The action runs on a thread-pool thread, and an exception it throws surfaces from
            // this await before any response is built.
            await Task.Run(() =>
            {
                response = action.Invoke((TService)service, ((TransportRequest<TRequest>)request.Item1).Request);
            }).ConfigureAwait(false);

            var transportResponse = new TransportResponse<TResponse>
            {
                Exception = null,
                Response = (TResponse)response
            };

            var responseMessage = new ProtoMessage();
            string messageId = string.Empty;
            // The request's message id is copied into InResponseTo so the caller can match the
            // reply to its request.
            requestMessage.Attributes.TryGetValue("MessageId ", out messageId);

            responseMessage.Attributes.Add("DeliveryResult", DeliveryResult.Delivered.ToString());
            responseMessage.Attributes.Add("InResponseTo", messageId);
            responseMessage.Attributes.Add("MessageType", MessageType.Response.ToString());
            // The attributes are added first because Serialize receives the same attribute map.
            responseMessage.Payload = ByteString.CopyFrom(serializer.Serialize(transportResponse, encryptedCertificateUsed, responseMessage.Attributes));

            return responseMessage;
        }
    }
}

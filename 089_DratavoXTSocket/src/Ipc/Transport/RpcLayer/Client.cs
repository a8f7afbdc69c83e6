/*
 * Sends typed requests to a server over a client channel and pairs each reply with its request
 * through a new GUID query id. Every public request method builds an XtsQuery that carries this
 * process's data, the request type and optional JSON arguments. SendQueryAndWaitForResult then
 * registers a completion object under that id, sends the query and awaits the reply. OnXtsResult,
 * which ConnectAsync attaches to the channel, routes incoming results: an empty-GUID id marks an
 * unsolicited event raised through EventReceived, and any other id completes the matching pending
 * query. ConnectAsync has to run first, or results never reach the handler.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer
{
    internal sealed class Client : IClient, IRequest.IRequestClient
    {
        public event EventHandler<MessageEvent> EventReceived;
        public event EventHandler<ConnectionData> ConnectionEvent;

        private IClientChannel channel;
        /// <summary>
        /// Factory called once per query, so each pending request waits on its own completion
        /// object.
        /// </summary>
        private Func<IQueryCompletion> getQueryCompletion;
        private IDeserializer deserializer;

        private readonly ILogger<Client> logger;
        private readonly ProcessData processData;
        /// <summary>
        /// Pending queries keyed by query id. Senders add and remove entries while OnXtsResult
        /// looks them up from the channel's event, which is why a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<string, IQueryCompletion> queryCompletions;
        /// <summary>
        /// Filled from the first result received and never replaced afterwards; it stays null, and
        /// GetServerProcessData returns null, until some result arrives.
        /// </summary>
        private ProcessData serverProcessData;

        public Client(IClientChannel channel, Func<IQueryCompletion> getQueryCompletion, IProcessUtil processUtil, IDeserializer deserializer, ILogger<Client> logger = null)
        {
            this.channel = channel;
            this.getQueryCompletion = getQueryCompletion;
            this.deserializer = deserializer;
            this.logger = logger ?? NullLogger<Client>.Instance;
            this.processData = processUtil.GetProcessData();
            this.queryCompletions = new ConcurrentDictionary<string, IQueryCompletion>();
        }

        public async Task<bool> ConnectAsync(string progId, CancellationToken cancellationToken)
        {
            // Hooks both channel events before connecting, so events raised while the connection
            // is made are already handled; the returned bool is the channel's own connect result.
            this.channel.XtsResultEvent += OnXtsResult;
            this.channel.ConnectionEvent += OnConnectionEvent;
            return await this.channel.ConnectChannelAsync(progId, cancellationToken).ConfigureAwait(false);
        }

        public ProcessData GetServerProcessData()
        {
            return this.serverProcessData;
        }

        public void Disconnect()
        {
            this.channel.DisconnectChannel();
        }

        public async Task<XTSResponse> ConnectAck(CancellationToken token)
        {
            return await this.ExecuteQuery(this.GetXtsQuery(RequestType.ConnectAck), token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> GetSchema(CancellationToken token)
        {
            return await this.ExecuteQuery(this.GetXtsQuery(RequestType.GetSchema), token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> Subscribe(List<string> values, CancellationToken token)
        {
            // The list travels as a JSON array string, for example ["a","b"], which the server
            // side deserializes again.
            var xtsQuery = this.GetXtsQuery(RequestType.Subscribe, JsonConvert.SerializeObject(values));
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> GetInfo(List<Request> attributes, CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.GetInfo, JsonConvert.SerializeObject(attributes));
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> RequestData(List<Request> requests, CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.RequestData, JsonConvert.SerializeObject(requests));
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> SendMessage(string content, CancellationToken token)
        {
            // Content is passed through as the arguments string without JSON serialization, unlike
            // the list-based requests.
            var xtsQuery = this.GetXtsQuery(RequestType.Message, content);
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> UnregisterCallback(CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.UnregisterCallback);
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> Init(JObject parameters, CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.Init, JsonConvert.SerializeObject(parameters));
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> IsValidationEnabled(CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.IsValidationEnabled);
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> GetSocketVersion(CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.GetSocketVersion);
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        public async Task<XTSResponse> GetMetadata(CancellationToken token)
        {
            var xtsQuery = this.GetXtsQuery(RequestType.GetMetadata);
            return await this.ExecuteQuery(xtsQuery, token).ConfigureAwait(false);
        }

        private void OnConnectionEvent(object sender, ConnectionData connectionData)
        {
            logger.LogDebug("OnConnectionEvent {isConnected}", connectionData.isConnected);
            this.ConnectionEvent?.Invoke(this, connectionData);
        }

        private void OnXtsResult(object sender, XtsResultEventData xtsResultEventData)
        {
            logger.LogDebug("Received result");
            // The first result wins; later results from other connections do not change the stored
            // server identity.
            if (this.serverProcessData == null)
            {
                this.serverProcessData = xtsResultEventData.connectionData.processData;
            }

            // Guid.Empty.ToString() is "00000000-0000-0000-0000-000000000000", an id GetXtsQuery
            // never produces because it always uses Guid.NewGuid, so it is free to tag
            // server-pushed events.
            if (xtsResultEventData.xtsResult.queryId == Guid.Empty.ToString())
            {
                var response = deserializer.Try<XTSResponse>(xtsResultEventData.xtsResult.response);
                // An event whose payload does not deserialize is dropped without notifying
                // subscribers.
                if (response is null) return;

                var messageEvent = new MessageEvent(xtsResultEventData.connectionData, response);
                this.EventReceived?.Invoke(this, messageEvent);
            }
            else
            {
                // A result whose id has no pending entry, because its sender already removed it or
                // never registered it, leaves queryCompletion null and is ignored.
                this.queryCompletions.TryGetValue(xtsResultEventData.xtsResult.queryId, out var queryCompletion);
                queryCompletion?.SetXtsResult(xtsResultEventData.xtsResult);
            }
        }

        private XtsQuery GetXtsQuery(RequestType requestType, string arguments = null)
        {
            // A fresh GUID per call keeps two concurrent requests of the same type from completing
            // each other's waits.
            return new XtsQuery(Guid.NewGuid().ToString(), this.processData, requestType, arguments);
        }

        private async Task<XTSResponse> ExecuteQuery(XtsQuery xtsQuery, CancellationToken cancellationToken)
        {
            var xtsResult = await this.SendQueryAndWaitForResult(xtsQuery, cancellationToken).ConfigureAwait(false);
            // A null result, from a failed send, and an unreadable response, through
            // Deserializer.Try, both reach the caller as null.
            return xtsResult is null ? null : deserializer.Try<XTSResponse>(xtsResult.response);
        }

        private async Task<XtsResult> SendQueryAndWaitForResult(XtsQuery xtsQuery, CancellationToken cancellationToken)
        {
            logger.LogDebug("Sending query of type {xtsQueryType}", xtsQuery.type);
            // Registered before sending, so a reply that arrives before the await below still
            // finds its completion.
            this.queryCompletions[xtsQuery.id] = this.getQueryCompletion();

            XtsResult result = null;
            var opSuccess = await this.channel.SendXtsQueryAsync(xtsQuery, cancellationToken).ConfigureAwait(false);
            if (opSuccess)
            {
                result = await this.queryCompletions[xtsQuery.id].WaitForResultAsync(cancellationToken).ConfigureAwait(false);
            }

            // Runs after both a failed send and a received result, so the id cannot be matched
            // again.
            this.queryCompletions.TryRemove(xtsQuery.id, out var _);
            return result;
        }
    }
}

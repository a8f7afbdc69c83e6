/*
 * Receives queries from a server channel, runs the command for each query's type and sends the
 * response back to the connection that asked. The reply carries the query's id so the client can
 * match it. The constructor attaches the channel handlers, and SetupAsync then creates the channel
 * under the given id. Disconnect events are passed to the acknowledgement handler, and TearDown
 * closes the channel.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer
{
    internal class Server : IServer
    {
        private readonly IServerChannel serverChannel;
        private readonly ICommandFactory commandFactory;
        private readonly IAcknowledgementHandler ackHandler;
        private readonly IProcessUtil processUtil;

        private readonly ILogger<Server> logger;

        public Server(
            IServerChannel serverChannel, ICommandFactory commandFactory, IAcknowledgementHandler ackHandler, IProcessUtil processUtil, ILogger<Server> logger = null)
        {
            this.serverChannel = serverChannel;
            this.commandFactory = commandFactory;
            this.ackHandler = ackHandler;
            this.processUtil = processUtil;
            // Handlers are attached at construction, before SetupAsync, so nothing raised once the
            // channel exists goes unhandled.
            this.serverChannel.XtsQueryEvent += OnXtsQueryEvent;
            this.serverChannel.ConnectionEvent += OnConnectionEvent;
            this.logger = logger ?? NullLogger<Server>.Instance;
        }

        public async Task SetupAsync(string progId, CancellationToken cancellationToken = default)
        {
            await this.serverChannel.CreateChannelAsync(progId, cancellationToken).ConfigureAwait(false);
        }

        public void TearDown()
        {
            logger.LogDebug("Tearing down...");
            this.serverChannel.TearDownChannel();
        }

        private void OnConnectionEvent(object sender, ConnectionData connectionData)
        {
            logger.LogDebug("OnConnectionEvent: {isConnected}", connectionData.isConnected);
            if (!connectionData.isConnected)
            {
                // Only disconnects are reported; the consumer is built with an empty list around
                // the connection that dropped.
                var consumer = new Consumer(connectionData, new List<string>());
                this.ackHandler.DisconnectAck(consumer);
            }
        }

        /// <summary>
        /// An async void event handler cannot hand exceptions back to the channel, so every failure
        /// is caught and logged here.
        /// </summary>
        private async void OnXtsQueryEvent(object sender, XtsQueryEventData xtsQueryEventData)
        {
            logger.LogDebug("OnXtsQueryEvent: {xtsQueryType}", xtsQueryEventData.xtsQuery.type);
            try
            {
                var consumer = new Consumer(xtsQueryEventData.connectionData, new List<string>());
                await this.ExecuteQuery(consumer, xtsQueryEventData.xtsQuery).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Could not handle XtsQueryEvent");
            }
        }

        private async Task ExecuteQuery(Consumer consumer, XtsQuery xtsQuery)
        {
            logger.LogDebug("Executing Query: {xtsQueryType}", xtsQuery.type);
            var command = this.commandFactory.GetCommand(xtsQuery.type);
            // An unknown query type sends no reply at all, so the client keeps waiting until its
            // cancellation token fires.
            if (command is null) return;

            var xtsResponse = await command.ExecuteAsync(xtsQuery.arguments, consumer).ConfigureAwait(false);
            // A null response is sent as the empty JSON object "{}". The server's process data
            // goes with every result, and the client stores it from the first one it receives.
            var xtsResult = new XtsResult(xtsQuery.id, this.processUtil.GetProcessData(), xtsResponse?.ToJSON() ?? new JObject().ToString());
            await this.serverChannel.SendXtsResultAsync(consumer.connectionData.connectionId, xtsResult).ConfigureAwait(false);
        }
    }
}

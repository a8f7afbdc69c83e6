/*
 * Runs a secure WebSocket server for protocol adapters, turning their JSON text messages into work
 * for PAManager and reporting when they leave. A connecting adapter is only checked when its
 * session opens. It is registered with PAManager.NewConnection once it sends an "apiInstanceInfo"
 * message, and every other message with a "mid" becomes a BasePAMessage queued under its session
 * id. Close and error events both end the session and call PAManager.Disconnection, but only a
 * close also notifies the TS connection. Start must be called after construction for the server to
 * run, and Close stops it.
 */
using log4net;
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.LoggingService.Client;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Messages;
using Dratavo.IoT.WebSocket;
using Dratavo.IoT.WebSocket.Server;

namespace Dratavo.IoT.TransactionEngine.Connections
{
    internal class PAConnection : IPAConnection
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private const string ApiInstanceInfoMsgId = "apiInstanceInfo";

        /// <summary>
        /// Created in the constructor and never replaced; every send, session close and event goes
        /// through it, keyed by the client session id.
        /// </summary>
        private readonly WssServer socket;

        internal PAConnection(int port, X509Certificate2 certificate) : this(port, certificate, null)
        {
        }

        /// <summary>
        /// Shared instance obtained once per connection object; it is used only to report adapter
        /// disconnections.
        /// </summary>
        private readonly TSConnection tsConnection = TSConnection.GetInstance();
        /// <summary>
        /// Handlers are attached here, before Start can be called, so they are already in place
        /// when the server accepts its first session.
        /// </summary>
        internal PAConnection(int port, X509Certificate2 certificate, X509Certificate2 rootCertificate)
        {
            socket = new WssServer(certificate, rootCertificate, port, 10 * 1000);
            Log.Debug("Waiting for PA connections...");

            socket.OnOpened += Socket_OnOpened;
            socket.OnClosed += Socket_OnClosed;
            socket.OnErrored += Socket_OnErrored;
            socket.OnMessagedString += Socket_OnMessagedString;
        }

        /// <summary>
        /// Returns whatever the server's Send reports for that session id; data is passed through
        /// as given, with no JSON wrapping.
        /// </summary>
        bool IPAConnection.SendMessage(string stackId, string data)
        {
            Log.Debug($"sending message {data} to {stackId}");
            return socket.Send(data, stackId);
        }


        internal void Close()
        {
            Log.Debug("Stopping server ... ");
            socket?.Stop();
        }

        internal bool Start()
        {
            socket.Start();
            Log.Info("Protocol adapter server successfully started");
            return true;
        }



        /// <summary>
        /// Runs on a close event. The session is closed first and PAManager is told next. The
        /// adapter's IP and type go to the TS connection only if PAManager still returns a handler
        /// for the id after Disconnection, with null and false as the other arguments.
        /// </summary>
        private void ProtocolStackDisconnected(string sessionId)
        {
            Log.Debug($"PA disconnected; session {sessionId}");

            TerminateSession(sessionId, "Disconnection", true);
            PAManager.Disconnection(sessionId);
            if(PAManager.GetHandler(sessionId,out var protocolAdapter))
            {
                tsConnection.ProtocolAdapterConnectionNotification(sessionId,protocolAdapter.PaIp,null,protocolAdapter.PaType,false);
            }
        }
        private void TerminateSession(string id, string reason, bool isPermanent = true)
        {
            socket.TryCloseSession(id, reason, isPermanent);

        }

        /// <summary>
        /// Text that fails to parse as a JSON object, or that lacks a "mid", is logged and dropped
        /// without closing the session.
        /// </summary>
        private void Socket_OnMessagedString(string clientId, string clientIp, string message)
        {
            JObject parsedMessage;
            try
            {
                parsedMessage = JObject.Parse(message);
            }
            catch (JsonException e)
            {
                Log.Error($"Session({clientId}): failed to parse message data ... ignoring message", e);
                return;
            }

            // The explicit string cast yields null when "mid" is absent, and the check below
            // treats that like an empty id.
            string messageId = (string)parsedMessage["mid"];

            if (string.IsNullOrEmpty(messageId))
            {
                Log.Error($"Session({clientId}): message id not supplied ... ignoring message");
                return;
            }

            // The registration message carries "instance", a JSON string describing the adapter's
            // protocol instances, and "patype". It is handled here and never queued.
            if (messageId.Equals(ApiInstanceInfoMsgId))
            {
                ProcessApiInstanceInfo(clientId, clientIp, (string)parsedMessage["instance"], (string)parsedMessage["patype"]);
                return;
            }

            JToken dataToken = parsedMessage["body"];
            string deviceId = (string)parsedMessage["did"];
            string deviceProfileApiId = (string)parsedMessage["dpid"];
            uint requestId = (uint)parsedMessage["trid"];
            string protocolId = (string)parsedMessage["pid"];
            string protocolInstanceId = (string)parsedMessage["rid"];

            var paMessage = new BasePAMessage
            {
                MessageId = messageId,
                DeviceId = deviceId,
                DeviceProfileApiId = deviceProfileApiId,
                RequestId = requestId,
                ProtocolId = protocolId,
                ProtocolInstanceId = protocolInstanceId,
                Data = dataToken
            };

            Log.Debug($"Session({clientId}): message received: {paMessage}", (int)paMessage.RequestId, paMessage.MessageId, paMessage.DeviceId, paMessage.DeviceProfileApiId, paMessage.ProtocolId, paMessage.ProtocolInstanceId);

            // Set after logging so the queued message records which session it came from; the same
            // id is also the queue key below.
            paMessage.ProtocolAdapterId = clientId;

            PAManager.EnqueueMessage(clientId, paMessage);
        }

        /// <summary>
        /// An error closes the session and calls Disconnection directly, without the TS
        /// notification that a normal close sends.
        /// </summary>
        private void Socket_OnErrored(string clientId, Exception ex, string message)
        {
            Log.Error($"Session({clientId}): an error occurred: {message}", ex);
            TerminateSession(clientId, "Disconnection", true);
            PAManager.Disconnection(clientId);
        }

        private void Socket_OnClosed(string clientId, int code, bool clean)
        {
            Log.Info($"Session({clientId}): session closed with code: {code} and clean: {clean}");
            ProtocolStackDisconnected(clientId);
        }

        /// <summary>
        /// Only rejects sessions; an accepted adapter is not registered until its apiInstanceInfo
        /// message arrives.
        /// </summary>
        private void Socket_OnOpened(string protocolAdapterId, WssClientInfo wci)
        {
            Log.Debug($"PA connection from {wci.IpAddress} opened");
            if (string.IsNullOrEmpty(protocolAdapterId))
            {
                Log.Error("Session protocol adapter id not supplied ... terminating session");
                TerminateSession(protocolAdapterId, "PA id not supplied");
                return;
            }

            if (!ProtocolManager.IsInitialized)
            {
                Log.Error($"Session({protocolAdapterId}): protocol manager not initialized ... closing session");
                // Unlike the other terminations, this passes false for isPermanent.
                TerminateSession(protocolAdapterId, "Uninitialized protocol manager", false);
                return;
            }
        }

        /// <summary>
        /// A missing patype ends the session, as does an instance payload that deserializes to
        /// null. Any exception thrown by deserialization or by PAManager.NewConnection is also
        /// caught and ends the session.
        /// </summary>
        private void ProcessApiInstanceInfo(string protocolAdapterId, string clientIp, string apiInstancesInfo, string paType)
        {
            if (string.IsNullOrEmpty(paType))
            {
                Log.Error($"PA Type is not supplied ...  terminating session");
                TerminateSession(protocolAdapterId, "PA Type is not supplied");
                return;
            }
            try
            {
                Log.Info($"Process instance info {apiInstancesInfo}");
                var instancesInfo = JsonConvert.DeserializeObject<ApiInstancesInfo>(apiInstancesInfo);

                if (instancesInfo == null)
                {
                    Log.Error($"Session({protocolAdapterId}): protocol instance information has null ... terminating session");
                    TerminateSession(protocolAdapterId, "Protocol instance information info has null");
                    return;
                }

                Log.Info($"PA connected with id:{protocolAdapterId}, session id:{protocolAdapterId}");


                PAManager.NewConnection(protocolAdapterId, clientIp, instancesInfo.Protocols, paType);
            }
            catch (Exception e)
            {
                Log.Error($"Session({protocolAdapterId}): protocol instance information does not have proper format ... terminating session", e);
                TerminateSession(protocolAdapterId, "Protocol instance information does not have proper format");
                return;
            }

        }
    }
}

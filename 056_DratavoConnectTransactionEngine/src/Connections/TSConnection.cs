using Serilog;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using CommCommon;
using System;
using System.Reflection;
using Priorities = Dratavo.Connect.Common.ProcessingPriorities.Priorities;

namespace Dratavo.Connect.TransactionEngine.Connections
{
    /// <summary>
    /// An event for telling to handle the message coming from MS
    /// </summary>
    /// <param name="msg">Incoming Message from MS</param>
    public delegate void MsgToMsHandlerDelegate(IncomingManagementServerMessage msg);

    /// <summary>
    /// The singleton class for the communication between TE and MS, or other services, like webserve, using Events.
    /// </summary>
    public class TSConnection : IDisposable
    {
        /// <summary>
        /// Log context is taken from the declaring type, so entries are tagged with TSConnection.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        private static TSConnection? tsConnection;

        private TSConnection() { }

        #region Envents

        private event MsgToMsHandlerDelegate? MsgToMSHandler;

        #endregion

        /// <summary>
        /// Lazy singleton without locking. Two threads calling it at the same moment could each
        /// create an instance.
        /// </summary>
        public static TSConnection GetInstance()
        {
            return tsConnection ?? (tsConnection = new TSConnection());
        }

        // Register the event handler
        public void RegisterMsgToMSHandler(MsgToMsHandlerDelegate handler)
        {
            // Multiple handlers may subscribe, and each one receives every message passed to Send.
            this.MsgToMSHandler += handler;
        }

        // Unregister the event handler
        public void UnRegisterMsgToMSHandler(MsgToMsHandlerDelegate handler)
        {
            this.MsgToMSHandler -= handler;
        }

        /// <summary>
        /// Send the message received from MS to message manager.
        /// </summary>
        /// <param name="msg">Message from MS</param>
        public void OnReceiveMSMessageStr(IncomingTransactionEngineMessage msg)
        {
            MSManager.ProcessMessage(msg);
        }

        /// <summary>
        /// Send the messages to MS using event
        /// </summary>
        /// <param name="managementServerMessage">Message to send</param>
        public void Send(IncomingManagementServerMessage managementServerMessage)
        {
            // A handler exception is logged and swallowed, and any handlers after the throwing one
            // in the invocation list are not called.
            try
            {
                // With no handler registered, the message is silently dropped.
                MsgToMSHandler?.Invoke(managementServerMessage);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception happens while sending message {IncomingManagementServerMessage} to MS. ", managementServerMessage);
            }
        }

        /// <summary>
        /// Send the message about a protocol adapter's connection state to MS
        /// </summary>
        public void ProtocolAdapterConnectionNotification(string clientId, string ip, ProtocolAdapterInfoMessage m)
        {
            // Used for the connect case, so every optional field comes from the adapter's init
            // message.
            ProtocolAdapterConnectionNotification(clientId, ip, m.PaType, m.Version, connected: true, m.MqttPa25HasLegacyTenantIdToggle,
                m.OverridePaName, m.ClusterPaWeight, m.WebhookReceiverAddress, m.RuntimeIdentifier, m.PaPurpose);
        }

        /// <summary>
        /// Used for the disconnect case. The init-only fields are sent as false or null because the
        /// handler does not keep them.
        /// </summary>
        internal void ProtocolAdapterConnectionNotification(string clientId, IPAHandler handler)
        {
            ProtocolAdapterConnectionNotification(clientId, handler.PaIp, handler.PaType, handler.Version,
                connected: false, 
                mqttPa25HasLegacyTenantIdToggle: false, 
                overridePaName: null, 
                clusterPaWeight: null, 
                webhookReceiverAddress: null,
                handler.RuntimeIdentifier,
                handler.PaPurpose);
        }

        private void ProtocolAdapterConnectionNotification(string clientId, string ip, string paType, string? version, 
            bool connected, bool mqttPa25HasLegacyTenantIdToggle,
            string? overridePaName, double? clusterPaWeight, string? webhookReceiverAddress, string? runtimeIdentifier,
            string paPurpose)
        {
            // Sent at high priority so that connection state changes are not queued behind
            // ordinary traffic.
            var message = new IncomingManagementServerMessage(Priorities.High)
            {
                ProtocolAdapterState = new ProtocolAdapterState
                {
                    ProtocolAdapterId = clientId,
                    PaType = paType,
                    IsConnected = connected,
                    IpAddress = ip,
                    Version = version,
                    MqttPa25HasLegacyTenantIdToggle = mqttPa25HasLegacyTenantIdToggle,
                    OverridePaName = overridePaName,
                    ClusterPaWeight = clusterPaWeight,
                    WebhookReceiverAddress = webhookReceiverAddress,
                    RuntimeIdentifier = runtimeIdentifier,
                    PaPurpose = paPurpose
                }
            };

            Send(message);
        }

        /// <summary>
        /// Only detaches subscribers. The static instance stays, so a later GetInstance returns
        /// this same object.
        /// </summary>
        public void Dispose()
        {
            MsgToMSHandler = null;
        }
    }
}

using CommCommon;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using System;
using System.Reflection;
using Log = Serilog.Log;

namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Single process-wide bridge carrying messages between the TE and the management server.
    /// </summary>
    public class TSConnection : IDisposable
    {
        private static TSConnection tsConnection;

        // Management-server to trans-server sending handling.
        private event MsgToMsHandlerDelegate MsgToMSHandler;

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);


        /// <summary>
        /// Prevent invalid instances being created
        /// </summary>
        private TSConnection()
        {
        }

        /// <summary>
        /// GetInstance
        /// </summary>
        /// <returns></returns>
        public static TSConnection GetInstance()
        {
            // Created on first call and reused from then on; after Dispose the same instance is
            // returned with no handlers.
            return tsConnection ?? (tsConnection = new TSConnection());
        }

        /// <summary>
        /// RegisterMsgToMSHandler
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterMsgToMSHandler(MsgToMsHandlerDelegate handler)
        {
            // RegisterMSHandler
            MsgToMSHandler += handler;
        }

        /// <summary>
        /// UnRegisterMsgToMSHandler
        /// </summary>
        /// <param name="handler"></param>
        public void UnRegisterMsgToMSHandler(MsgToMsHandlerDelegate handler)
        {
            // UnREgisterMSHandler
            MsgToMSHandler -= handler;
        }

        /// <summary>
        /// Receives managenet-server messages.
        /// </summary>
        /// <param name="msg">The message sent by management-server</param>
        public void OnReceiveMSMessageStr(IncomingTransactionEngineMessage msg)
        {
            // Management server messages are handed straight to MSManager with no filtering here.
            MSManager.ProcessMessage(msg);
        }

        /// <summary>
        /// Sends messages to Mgmt-Server.
        /// </summary>
        /// <param name="msg">The message to be sent to management-server</param>
        public void Send(IncomingManagementServerMessage msg)
        {
            try
            {
                // With no handler registered the message is dropped silently. If one handler
                // throws, later handlers in the chain are skipped and the exception is only
                // logged.
                MsgToMSHandler?.Invoke(msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception happens while sending message {IncomingManagementServerMessage} to MS. ", msg);
            }
        }

        /// <summary>
        /// Send Protocol Adapter state change notifications to Management Server
        /// </summary>
        /// <param name="m"></param>
        public void ProtocolAdapterConnectionNotification(string clientId, string ip, ProtocolAdapterInfoMessage m)
        {
            // Connect path: IsConnected is true and all optional PA fields are forwarded.
            ProtocolAdapterConnectionNotification(clientId, ip, m.PaType, m.Version, true, m.MqttPa25HasLegacyTenantIdToggle, m.OverridePaName, m.ClusterPaWeight, m.WebhookReceiverAddress);
        }

        /// <summary>
        /// Send Protocol Adapter state change notifications to Management Server
        /// </summary>
        /// <param name="handler"></param>
        internal void ProtocolAdapterConnectionNotification(string clientId, IPAHandler handler)
        {
            // Disconnect path: IsConnected is false, and the toggle, name override, weight and
            // webhook address are reset to false or null.
            ProtocolAdapterConnectionNotification(clientId, handler.PaIp, handler.PaType, handler.Version, false, false, null, null, null);
        }

        /// <summary>
        /// Send Protocol Adapter state change notifications to Management Server
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="ip"></param>
        /// <param name="paType"></param>
        /// <param name="version"></param>
        /// <param name="connected"></param>
        private void ProtocolAdapterConnectionNotification(string clientId, string ip, string paType, string version,
            bool connected, bool mqttPa25HasLegacyTenantIdToggle, string overridePaName, double? clusterPaWeight, string webhookReceiverAddress)
        {
            // Every PA state change is queued at Medium priority.
            var msg = new IncomingManagementServerMessage(priority: Common.ProcessingPriorities.Priorities.Medium)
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
                    WebhookReceiverAddress = webhookReceiverAddress
                }
            };

            Send(msg);
        }

        public void Dispose()
        {
            // Only drops the handlers; the static instance is kept and reused by GetInstance.
            MsgToMSHandler = null;
        }
    }
}

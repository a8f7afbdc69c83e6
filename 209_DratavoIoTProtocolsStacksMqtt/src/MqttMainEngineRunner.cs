/*
 * Runs the MQTT engine. Run copies configuration into the shared MqttStateObject singleton,
 * optionally starts a GC monitor, then defers to the base runner. The message handler is an
 * MqttMessageHandler sized by the task counts, and one MqttConnection is registered with it as a
 * cluster connection. CreateConnectionHandlers must run before StartConnectionHandlers or Stop,
 * which use the connection it creates.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using System;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    internal class MqttMainEngineRunner(IMqttMainEngineParameters mainEngineParameters) :
        BaseMainEngineRunner<IMqttMainEngineParameters>(
            mainEngineParameters, MqttStateObject.Instance)
    {
        private MqttConnection MqttConnection { get; set; }

        private GCMonitor GcMonitor { get; set; }

        public override void Run()
        {
            MqttStateObject.Instance.UseTenantIdLegacy = MainEngineParameters.UseTenantIdLegacy;
            MqttStateObject.Instance.FallbackTenantId = MainEngineParameters.FallbackTenantId;
            MqttStateObject.Instance.NewDeviceSettings = MainEngineParameters.NewDeviceSettings;
            // Wrapped lazily, so the module is built on first access, using the system clock.
            MqttStateObject.Instance.BufferedStatusMsgModule = new LazyProperty<BufferedStatusMessageModule>(() =>
                new BufferedStatusMessageModule(MainEngineParameters.BufferedStatusMessageConfig, TimeProvider.System));
            MqttStateObject.Instance.ClusterPaWeight = MainEngineParameters.ClusterPaWeight;

            // When disabled, GcMonitor stays null, which Stop handles with a null-conditional
            // call.
            if (MainEngineParameters.UseGcMonitor)
            {
                GcMonitor = new GCMonitor();
                GcMonitor.Start();
            }

            base.Run();
        }

        protected override IMessageHandler CreateMessageHandler()
        {
            return new MqttMessageHandler(MainEngineParameters.NumIncomingMsgProcessingTasks, MainEngineParameters.NumRetainedMsgProcessingTasks);
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();

            // This cast succeeds only because CreateMessageHandler returns an MqttMessageHandler;
            // any other handler type throws InvalidCastException.
            var messageHandler = (MqttMessageHandler)MessageHandler;

            MqttConnection = new MqttConnection(MainEngineParameters.UseStrictMqttClientRemoteCertValidation);
            MqttConnection.AddListener(MessageHandler, null, null);
            MqttConnection.AddListener(MessageHandler, "Disconnection", messageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", messageHandler.OnClientReconnectAsync);
            MessageHandler.AddConnection(MqttConnection, ConnectionType.Cluster);
        }

        protected override void StartConnectionHandlers()
        {
            // Throws NullReferenceException if CreateConnectionHandlers has not yet assigned
            // MqttConnection.
            MqttConnection.Init();
            MqttConnection.Start();

            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            // Shutdown runs in reverse: the MQTT connection closes first, then the base runner,
            // then the GC monitor.
            MqttConnection.Close();

            base.Stop();

            GcMonitor?.Stop();
        }
    }
}

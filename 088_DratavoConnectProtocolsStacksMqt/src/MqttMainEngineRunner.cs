/*
 * Runs the MQTT engine on top of the base runner: RunAsync copies configuration into the shared
 * MqttStateObject singleton and optionally starts a GC monitor before handing over to the base
 * run. The overrides supply an MqttMessageHandler and an MqttConnection wired to it. Stop shuts
 * the connection first, then the base runner, then the monitor.
 */
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt;

internal class MqttMainEngineRunner : BaseMainEngineRunner<IMqttMainEngineParameters>
{
    private MqttConnection MqttConnection { get; set; }

    private GCMonitor GcMonitor { get; set; }

    public MqttMainEngineRunner(IMqttMainEngineParameters mainEngineParameters,
        IFeatureManagerSnapshot featureManagerSnapshot)
        : base(mainEngineParameters, MqttStateObject.Instance, featureManagerSnapshot)
    {
    }

    public override async Task RunAsync()
    {
        var mqttState = MqttStateObject.Instance;

        // These assignments happen before base.RunAsync, so state is set before the base run
        // begins.
        mqttState.UseTenantIdLegacy = MainEngineParameters.UseTenantIdLegacy;
        mqttState.FallbackTenantId = MainEngineParameters.FallbackTenantId;
        mqttState.NewDeviceSettings = MainEngineParameters.NewDeviceSettings;
        // Lazy, so the module is built only on first access, using the system clock.
        mqttState.BufferedStatusMsgModule = new LazyProperty<BufferedStatusMessageModule>(() => new BufferedStatusMessageModule(MainEngineParameters.BufferedStatusMessageConfig, TimeProvider.System));
        mqttState.ClusterPaWeight = MainEngineParameters.ClusterPaWeight;

        // When disabled GcMonitor stays null, which is why Stop uses a null-conditional call.
        if (MainEngineParameters.UseGcMonitor)
        {
            GcMonitor = new GCMonitor();
            GcMonitor.Start();
        }
        
        await base.RunAsync();
    }

    protected override IMessageHandler CreateMessageHandler()
    {
        return new MqttMessageHandler(MainEngineParameters.NumIncomingMsgProcessingTasks, MainEngineParameters.NumRetainedMsgProcessingTasks);
    }

    protected override void CreateConnectionHandlers()
    {
        base.CreateConnectionHandlers();

        // The cast relies on CreateMessageHandler having returned an MqttMessageHandler; it gives
        // access to the disconnect and reconnect callbacks.
        var handler = (MqttMessageHandler)MessageHandler;

        MqttConnection = new MqttConnection(MainEngineParameters.UseStrictMqttClientRemoteCertValidation);
        MqttConnection.AddListener(MessageHandler);
        MqttConnection.AddListener(MessageHandler, "Disconnection", handler.OnClientDisconnectAsync);
        MqttConnection.AddListener(MessageHandler, "Reconnection", handler.OnClientReconnectAsync);
        MessageHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
    }

    protected override void StartConnectionHandlers()
    {
        // Init runs before Start, and the MQTT connection starts before the base handlers.
        MqttConnection.Init();
        MqttConnection.Start();
        base.StartConnectionHandlers();
    }

    public override void Stop()
    {
        MqttConnection.Close();
        base.Stop();
        GcMonitor?.Stop();
    }
}

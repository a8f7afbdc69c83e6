/*
 * Runs the SNMP protocol engine on top of the shared base runner. RunAsync copies the multicast
 * discovery and firmware-update check settings from the parameters into the shared SnmpStateObject
 * singleton, then awaits the base run. The connection-handler overrides wire an SNMP connection, a
 * trap handler and the message handler together, and start and stop them around the base
 * behaviour.
 */
using Microsoft.FeatureManagement;

using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Snmp.Trap;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Snmp;

internal class SnmpMainEngineRunner : BaseMainEngineRunner<ISnmpMainEngineParameters>
{
    public SnmpMainEngineRunner(
        ISnmpMainEngineParameters mainEngineParameters,
        IFeatureManagerSnapshot featureManagerSnapshot) : base(
            mainEngineParameters, SnmpStateObject.Instance, featureManagerSnapshot)
    {
    }

    private SnmpConnection SnmpConnection { get; set; }

    private SnmpTrapHandler SnmpTrapHandler { get; set; }

    public override async Task RunAsync()
    {
        // These values are copied before base.RunAsync is awaited, so the singleton already holds
        // them when the base run proceeds.
        SnmpStateObject.Instance.UseMulticastDiscovery = MainEngineParameters.UseMulticastDiscovery;
        SnmpStateObject.Instance.MaxAddressesForMulticastDiscovery =
            MainEngineParameters.MaxAddressesForMulticastDiscovery;

        SnmpStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds =
            MainEngineParameters.FirmwareUpdateVersionCheckIntervalInSeconds;
        SnmpStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds =
            MainEngineParameters.FirmwareUpdateVersionCheckTimeoutInSeconds;
        SnmpStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs =
            MainEngineParameters.FirmwareUpdateTimeWaitBeforeCheckMs;

        await base.RunAsync();
    }

    protected override IMessageHandler CreateMessageHandler()
    {
        return new SnmpMessageHandler();
    }

    protected override void CreateConnectionHandlers()
    {
        // This is called first because the lines below use TEConnection and MessageHandler from
        // the base class.
        base.CreateConnectionHandlers();

        SnmpTrapHandler = new SnmpTrapHandler();
        SnmpTrapHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);

        SnmpConnection = new SnmpConnection();
        // The trap handler listens to the SNMP connection and also holds it as a connection,
        // alongside the transaction-engine connection.
        SnmpConnection.AddListener(SnmpTrapHandler);

        MessageHandler.AddConnection(SnmpConnection, ConnectionType.Snmp);
        SnmpTrapHandler.AddConnection(SnmpConnection);
    }

    protected override void StartConnectionHandlers()
    {
        // Both handlers are initialised before either starts, and the SNMP handlers start before
        // the base handlers.
        SnmpConnection.Init();
        SnmpTrapHandler.Init();
        SnmpConnection.Start();
        SnmpTrapHandler.Start();

        base.StartConnectionHandlers();
    }

    public override void Stop()
    {
        // Only the trap handler is closed here before the base stop runs.
        SnmpTrapHandler.Close();
        base.Stop();
    }
}

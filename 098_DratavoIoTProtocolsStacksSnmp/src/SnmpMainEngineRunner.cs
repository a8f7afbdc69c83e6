using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Snmp.Trap;

namespace Dratavo.IoT.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Class responsible for running the underlying stack.
    /// </summary>
    internal class SnmpMainEngineRunner : BaseMainEngineRunner<ISnmpMainEngineParameters>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="SnmpMainEngineRunner"/>.
        /// </summary>
        public SnmpMainEngineRunner(ISnmpMainEngineParameters mainEngineParameters) : base(mainEngineParameters, SnmpStateObject.Instance)
        {
        }

        private SnmpConnection SnmpConnection { get; set; }

        private SnmpTrapHandler SnmpTrapHandler { get; set; }

        /// <summary>
        /// Method that executes the stack logic.
        /// </summary>
        public override void Run()
        {
            // Settings are copied into the shared singleton before base.Run, so everything it
            // starts already sees the configured discovery and firmware-update values.
            SnmpStateObject.Instance.UseMulticastDiscovery = MainEngineParameters.UseMulticastDiscovery;
            SnmpStateObject.Instance.MaxAddressesForMulticastDiscovery = MainEngineParameters.MaxAddressesForMulticastDiscovery;
            SnmpStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckIntervalInSeconds;
            SnmpStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckTimeoutInSeconds;
            SnmpStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs = MainEngineParameters.FirmwareUpdateTimeWaitBeforeCheckMs;
            base.Run();
        }

        /// <summary>
        /// Builds an instance of <see cref="IMessageHandler"/>.
        /// </summary>
        protected override IMessageHandler CreateMessageHandler()
        {
            return new SnmpMessageHandler();
        }

        /// <summary>
        /// Builds an instance of <see cref="SnmpTrapHandler"/>.
        /// </summary>
        protected override void CreateConnectionHandlers()
        {
            // The base call comes first because TEConnection and MessageHandler, used below, are
            // expected to exist after it.
            base.CreateConnectionHandlers();
            SnmpTrapHandler = new SnmpTrapHandler();
            SnmpTrapHandler.AddConnection(TEConnection, ConnectionType.In);

            SnmpConnection = new SnmpConnection();
            // Traps arriving on the connection are forwarded to the trap handler; the two null
            // arguments apply no filter values for this generic listener.
            SnmpConnection.AddListener(this.SnmpTrapHandler, null, null, SnmpConnectionListenerCategory.Generic);
            // Both the message handler and the trap handler send outbound traffic through the same
            // connection instance.
            MessageHandler.AddConnection(SnmpConnection, ConnectionType.Out);
            SnmpTrapHandler.AddConnection(SnmpConnection, ConnectionType.Out);
        }

        /// <summary>
        /// Starts underlying stack by performing several operations.
        /// </summary>
        protected override void StartConnectionHandlers()
        {
            // Both components are initialized before either starts, and the base handlers start
            // last, after the SNMP connection is running.
            SnmpConnection.Init();
            SnmpTrapHandler.Init();

            SnmpConnection.Start();
            SnmpTrapHandler.Start();
            base.StartConnectionHandlers();
        }

        /// <summary>
        /// Stops underlying stack by performing several operations.
        /// </summary>
        public override void Stop()
        {
            // Only the trap handler is closed here; SnmpConnection is not explicitly closed in
            // this method.
            SnmpTrapHandler.Close();
            base.Stop();
        }
    }
}

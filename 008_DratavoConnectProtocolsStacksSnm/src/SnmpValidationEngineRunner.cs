using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Runs the adapter in validation mode: the SNMP message handler with its connection (no trap listeners are
    /// bound in this mode) behind the validation handler.
    /// </summary>
    internal class SnmpValidationEngineRunner : BaseValidationEngineRunner<IValidationParameters>
    {
        /// <summary>
        /// The SNMP state singleton is shared with the validation handler, which uses the same
        /// instance.
        /// </summary>
        public SnmpValidationEngineRunner(IValidationParameters validationParameters) : base(validationParameters, SnmpStateObject.Instance)
        {
        }

        /// <summary>
        /// Null until CreateConnectionHandlers runs; StartConnectionHandlers and Stop rely on it
        /// being set.
        /// </summary>
        private SnmpConnection SnmpConnection { get; set; }

        protected override IMessageHandler CreateMessageHandler() => new SnmpMessageHandler();

        protected override void CreateConnectionHandlers()
        {
            // The base handlers are created first; the SNMP connection is then attached to the
            // message handler under the Snmp type.
            base.CreateConnectionHandlers();

            SnmpConnection = new SnmpConnection();
            MessageHandler.AddConnection(SnmpConnection, ConnectionType.Snmp);
        }

        protected override void StartConnectionHandlers()
        {
            // The SNMP connection is initialized and started before the base handlers start.
            SnmpConnection.Init();
            SnmpConnection.Start();

            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            // The base is stopped first, and only then is the SNMP connection closed.
            base.Stop();
            SnmpConnection.Close();
        }

        protected override IConnection CreateValidationHandler()
        {
            return new SnmpValidationHandler(ValidationParameters.ValidationModeInputFilePath, ValidationParameters.ValidationModeOutputFilePath, ValidationParameters.ValidationModeInitDataFileEncryptionKey);
        }
    }
}

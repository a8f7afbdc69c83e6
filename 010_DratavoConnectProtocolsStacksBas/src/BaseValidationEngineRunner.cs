using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Class to run validation on PA Plugin files, which are input in the form of a JSON array of parameters, by creating and running the TE connections
    /// </summary>
    /// <typeparam name="TValidationParams"> The parameters to be validated </typeparam>
    /// <param name="validationParameters"> Settings / cluster settings JSON array that needs to be validated </param>
    /// <param name="stateObject"> Engine state object to be initialized </param>
    public abstract class BaseValidationEngineRunner<TValidationParams>(TValidationParams validationParameters, BaseStateObject stateObject) : BaseEngineRunner
        where TValidationParams : IValidationParameters
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        protected TValidationParams ValidationParameters { get; } = validationParameters;
        protected BaseStateObject StateObject { get; } = stateObject;

        protected abstract IConnection CreateValidationHandler();

        protected override IConnection CreateTEConnection()
        {
            return CreateValidationHandler();
        }

        protected override bool TryCreatePsConnection(out IConnection? connection)
        {
            connection = null;
            return false;
        }

        public override Task RunAsync()
        {
            try
            {
                // A fresh identifier per validation run keeps this run's component distinct from
                // any running instance.
                StateObject.ComponentId = Guid.NewGuid().ToString();
                // Must be set before the handlers are created so they see validation mode during
                // initialization.
                StateObject.IsRunningInValidationMode = true;

                // Create, start and stop run in this order; Start blocks until all init actions
                // finish, so Stop happens only after every result has arrived.
                CreateConnectionHandlers();
                StartConnectionHandlers();
                Stop();

                ((BaseValidationHandlerNG)TEConnection).FinalizeValidation();
            }
            catch (Exception ex)
            {
                Log.Error($"ValidationEngineRunner Run Failed: {ex.Message}");
                // Any failure ends the process with -1; the awaiting caller never sees the
                // exception.
                Environment.Exit(-1);
            }

            return Task.CompletedTask;
        }

    }
}

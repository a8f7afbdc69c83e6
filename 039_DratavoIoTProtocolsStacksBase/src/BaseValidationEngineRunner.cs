/*
 * Runs a single validation pass instead of the long-running engine. Run gives the shared state
 * object a fresh GUID component id and marks it as validating, then creates, starts and stops the
 * connection handlers, and finally asks the TE connection to finalize validation. That connection
 * comes from the subclass's CreateValidationHandler and is cast to BaseValidationHandlerNG, so it
 * must derive from that type. Any exception is logged and the process exits with code -1.
 */
using System.Reflection;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
  public abstract class BaseValidationEngineRunner<TValidationParams> : BaseEngineRunner
    where TValidationParams : IValidationParameters
  {
    protected BaseValidationEngineRunner(TValidationParams validationParameters, BaseStateObject stateObject)
    {
      ValidationParameters = validationParameters;
      StateObject = stateObject;
    }

    protected TValidationParams ValidationParameters { get; }
    protected BaseStateObject StateObject { get; }

    protected override IConnection CreateTEConnection()
    {
      return CreateValidationHandler();
    }

    public override void Run()
    {
      try
      {
        // Generating a temporary but unique ComponentId for the validation process
        StateObject.ComponentId = Guid.NewGuid().ToString();
        StateObject.IsRunningInValidationMode = true;

        //Create the handlers
        CreateConnectionHandlers();

        //Start the handlers
        StartConnectionHandlers();

        //Now Stop everything
        Stop();

        ((BaseValidationHandlerNG)TEConnection).FinalizeValidation();
      }
      catch (Exception e)
      {
        Log.Error("ValidationEngineRunner Run Failed: " + e.Message);
        Environment.Exit(-1);
      }
    }

    protected abstract IConnection CreateValidationHandler();

    static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);
  }
}

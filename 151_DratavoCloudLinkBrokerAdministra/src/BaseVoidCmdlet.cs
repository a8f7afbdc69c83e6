using JetBrains.Annotations;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;



namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The administration cmdlet that performs an operation without a result.
/// </summary>
public abstract class BaseVoidCmdlet : BaseAdministrationCmdlet
{
    /// <summary>
    ///     The method to perform the operation without a result.
    /// </summary>
    protected abstract void VoidOperationImplementation();

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseVoidCmdlet" /> class.
    /// </summary>
    /// <param name="listenerFactory">
    ///   The listener factory.
    /// </param> 
    protected BaseVoidCmdlet([NotNull] Func<IServiceProvider, ICmdLetListener> listenerFactory)
        : base(listenerFactory)
    {
    }
    
    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // Exceptions thrown by the implementation propagate; success is reported only when it
        // returns normally.
        VoidOperationImplementation();
        return Result.Succeeded;
    }

    /// <inheritdoc />
    protected override Result ProcessResult(Result result) =>
        result;
}

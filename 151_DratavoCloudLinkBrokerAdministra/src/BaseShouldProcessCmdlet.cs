using JetBrains.Annotations;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the base class for the cmdlet that requires a user confirmation to proceed.
/// </summary>
public abstract class BaseShouldProcessCmdlet : BaseAdministrationCmdlet
{
    private readonly string _shouldProcessMessage;

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseShouldProcessCmdlet" /> class.
    /// </summary>
    /// <param name="listenerFactory">
    ///     The listener factory.
    /// </param> 
    /// <param name="shouldProcessMessage">
    ///     The should process message.
    /// </param>
    protected BaseShouldProcessCmdlet(
        [NotNull] Func<IServiceProvider, ICmdLetListener> listenerFactory,
        string shouldProcessMessage
    ) : base(listenerFactory)
    {
        // A null, empty or whitespace message throws at construction.
        _shouldProcessMessage = !string.IsNullOrWhiteSpace(shouldProcessMessage)
            ? shouldProcessMessage
            : throw new ArgumentException(nameof(shouldProcessMessage));
    }

    /// <summary>
    ///     The method to validate the command-line arguments.
    /// </summary>
    /// <param name="builder">
    ///     The validation builder.
    /// </param>
    protected override void Validation(IValidationBuilder builder)
    {
        // A declined confirmation yields Cancelled with no message, so nothing is printed and
        // later validators are skipped.
        builder.Add(() => ShouldProcess(_shouldProcessMessage)
            ? Tuple.Create(Result.Succeeded, (string?)null)
            : Tuple.Create(Result.Cancelled, (string?)null)
        );
        
        AdditionalValidation(builder);
    }

    /// <summary>
    ///     The method to validate the command-line arguments.
    /// </summary>
    /// <param name="builder">
    ///     The validation builder.
    /// </param>
    protected virtual void AdditionalValidation(IValidationBuilder builder)
    {
    }
}

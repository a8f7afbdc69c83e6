using Dratavo.NetStandard.Abstractions;
using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.NetStandard.PowerShell;
using System.Management.Automation;



namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the base class for the administration PowerShell cmdlets.
/// </summary>
public abstract class BaseAdministrationCmdlet : PowerShellCmdlet
{
    /// <summary>
    /// Built lazily so that subclass parameters, such as AppSettingsFilePath bound by PowerShell
    /// after construction, are set before AddServices runs.
    /// </summary>
    private readonly Lazy<IServiceProvider> _serviceProvider;

    /// <summary>
    ///     The method to perform the operation implementation.
    /// </summary>
    /// <returns>
    ///     The result of the operation.
    /// </returns>
    protected abstract Result OperationImplementation();

    /// <summary>
    ///     Initializes a new instance of the <see cref="BaseAdministrationCmdlet" /> class.
    /// </summary>
    /// <param name="listenerFactory">
    ///     The listener factory.
    /// </param>
    protected BaseAdministrationCmdlet([NotNull] Func<IServiceProvider, ICmdLetListener> listenerFactory)
    {
        if (listenerFactory is null)
        {
            throw new ArgumentNullException(nameof(listenerFactory));
        }

        _serviceProvider = new(() =>
        {
            // Registration order matters: core logging first, then subclass services, and the
            // listener factory last, so the factory can resolve services the subclass added.
            IServiceCollection services = new ServiceCollection();

            services.AddAdministrationCore();

            AddServices(services);

            services.AddSingleton(listenerFactory);

            return services.BuildServiceProvider();
        });
    }

    /// <summary>
    ///     The method to validate the command-line arguments.
    /// </summary>
    /// <param name="builder">
    ///     The validation builder.
    /// </param>
    protected virtual void Validation(IValidationBuilder builder)
    {
    }

    /// <summary>
    ///     The method to perform the operation.
    /// </summary>
    /// <returns>
    ///     The result of the operation.
    /// </returns>
    protected override Result Operation()
    {
        // Validators run in the order they were added, and the first non-success result stops the
        // chain.
        ValidationBuilder builder = new();
        Validation(builder);

        (Result result, string? message) = builder.Validate();
        if (result == Result.Succeeded)
        {
            // The operation runs only when every validator succeeded.
            result = OperationImplementation();
        }
        else if (message is not null)
        {
            // A failed or cancelled validation with no message writes nothing; the result is still
            // passed to ProcessResult.
            WriteObject(message);
        }

        return ProcessResult(result);
    }

    /// <summary>
    ///     Adds the service to the service collection before the <see cref="ICmdLetListener" /> registration.
    /// </summary>
    /// <param name="services">
    ///     The service collection.
    /// </param>
    protected virtual void AddServices([NotNull] IServiceCollection services)
    {
    }

    /// <summary>
    ///     Gets the service.
    /// </summary>
    /// <typeparam name="T">
    ///     The service type.
    /// </typeparam>
    /// <returns>
    ///     The service instance.
    /// </returns>
    protected T GetService<T>() =>
        _serviceProvider.Value.GetRequiredService<T>();

    /// <summary>
    ///     Gets the listener.
    /// </summary>
    /// <returns>
    ///     The listener.
    /// </returns>
    protected override ICmdLetListener GetListener() =>
        GetService<ICmdLetListener>();

    /// <summary>
    ///     The method to process the operation result.
    /// </summary>
    /// <param name="result">
    ///     The operation result.
    /// </param>
    /// <returns>
    ///     The final operation result.
    /// </returns>
    protected virtual Result ProcessResult(Result result)
    {
        // Any result other than these three values is returned without output.
        switch (result)
        {
            case Result.Succeeded:
                this.Succeeded();
                break;
            case Result.Failed:
                this.Failed();
                break;
            case Result.Cancelled:
                WriteObject($"{this.GetCommandName()} has been cancelled.");
                break;
        }

        return result;
    }
}

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.Application;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.PowerShell;




namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Provides the factory methods to create listener instances.
/// </summary>
internal static class Listeners
{
    /// <summary>
    ///     The factory method creating the <see cref="LoggingCmdletListener" />.
    /// </summary>
    /// <param name="serviceProvider">
    ///     The service provider.
    /// </param>
    public static ICmdLetListener LoggingListener(IServiceProvider serviceProvider) =>
        new LoggingCmdletListener(serviceProvider.CreateLogger());

    /// <summary>
    ///     The factory method creating the <see cref="DatabaseAuditListener" />.
    /// </summary>
    /// <param name="serviceProvider">
    ///     The service provider.
    /// </param>
    public static ICmdLetListener DatabaseAuditListener(IServiceProvider serviceProvider) =>
        new DatabaseAuditListener(
            serviceProvider.GetRequiredService<IEntityCollection<InstallLog>>(),
            serviceProvider.CreateLogger()
        );
    
    /// <summary>
    ///     The factory method creating the <see cref="LoggerAuditListener" />.
    /// </summary>
    /// <param name="serviceProvider">
    ///     The service provider.
    /// </param>
    public static ICmdLetListener FileAuditListener(IServiceProvider serviceProvider) =>
        new LoggerAuditListener(
            auditLogger: ApplicationUtils
                .CreateSerilogLogger(c => c.AddDefaultFileLogging(ApplicationUtils.GetProgramDataRelativePath("DRATAVO", "CloudLinkBrokerAdministration", "audit.log")).MinimumLevel.Information())
                .CreateDotNetLogger("Audit"),
            logger: serviceProvider.CreateLogger()
        );
    
    /// <summary>
    ///     Creates the logger from the given service provider.
    /// </summary>
    /// <param name="serviceProvider">
    ///     The service provider.
    /// </param> 
    /// <returns>
    ///     The <see cref="ILogger" /> instance.
    /// </returns>
    private static ILogger CreateLogger(this IServiceProvider serviceProvider) =>
        ApplicationUtils.CreateSerilogLogger(c => c.MinimumLevel.Warning())
            .CreateDotNetLogger("Console");
}

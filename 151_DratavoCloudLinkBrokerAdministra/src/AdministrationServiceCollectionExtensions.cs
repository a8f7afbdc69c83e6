using Microsoft.Extensions.DependencyInjection;
using Dratavo.Application;
using Dratavo.TelnoNex.Persistence;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Cryptography;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Extension methods for the <see cref="IServiceCollection" />.
/// </summary>
internal static class AdministrationServiceCollectionExtensions
{
    /// <summary>
    ///     The method to add the database service to the service collection.
    /// </summary>
    /// <param name="services">
    ///     The service collection.
    /// </param>
    /// <param name="appSettingsFilePath">
    ///     The path to the 'appSettings.json' file.
    /// </param>
    /// <returns>
    ///     The <see cref="IServiceCollection" /> instance.
    /// </returns>
    public static IServiceCollection AddDatabase(this IServiceCollection services, string appSettingsFilePath)
    {
        // The stored connection string is encrypted, so it is decrypted with the default crypto
        // provider before the database is opened.
        var connectionString = AdministrationUtils.GetDatabaseConfiguration(appSettingsFilePath).ConnectionString.Value;
        var cryptoProvider = CryptoProviderFactory.CreateDefaultCryptoProvider();
        var decryptedConnectionString = cryptoProvider.DecryptText(connectionString);
        // The database and store are built eagerly here, once per service provider, so a bad path
        // or connection string fails at registration time.
        var database = DatabaseFactory.CreateDatabase(decryptedConnectionString);
        var store = MobiControlPersistence.CreateDatabasePersistence(database).Store;

        // The collections are resolved from the one store created above, so the audit log and the
        // broker list share the same database instance.
        return services
            .AddSingleton(database)
            .AddSingleton(sp => store.GetCollection<InstallLog>())
            .AddSingleton(sp => store.GetCollection<Dratavo.TelnoNex.Persistence.Abstractions.CloudLinkBroker>());
    }

    /// <summary>
    ///     The method to add the administration core services to the service collection.
    /// </summary>
    /// <param name="services">
    ///     The service collection.
    /// </param>
    /// <returns>
    ///     The <see cref="IServiceCollection" /> instance.
    /// </returns>
    public static IServiceCollection AddAdministrationCore(this IServiceCollection services) =>
        services.AddSerilogLogging(ApplicationUtils.CreateApplicationLogger("CloudLinkBrokerAdministration", "DRATAVO"));
}

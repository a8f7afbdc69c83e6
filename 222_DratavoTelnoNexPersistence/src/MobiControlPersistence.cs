using Microsoft.Extensions.Caching.Memory;
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Auxiliary;
using Dratavo.TelnoNex.Persistence.CloudLink;
using Dratavo.TelnoNex.Persistence.SensitiveData;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;
using Dratavo.SensitiveDataProtection;
using Dratavo.SensitiveDataProtection.Implementation;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.TelnoNex.Persistence
{
    /// <summary>
    /// Represents mobi connect SQL database.
    /// </summary>
    public sealed class MobiControlPersistence
    {
        private readonly SensitiveDataManipulations _sensitiveDataManipulations;
        private readonly Lazy<IEntityStore> _store;
        private readonly IDatabase _database;

#nullable enable

        /// <summary>
        /// Initializes a new instance of the <see cref="MobiControlPersistence"/> class.
        /// </summary>
        /// <param name="database">The database the persistence namespace should represent.</param>
        /// <param name="sensitiveDataEncryptionService">The <see cref="ISensitiveDataEncryptionService"/> used for data encryption.</param>
        /// <param name="dataKeyService">The <see cref="IDataKeyService"/> used for data key management.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="database"/> is null.</exception>
        public MobiControlPersistence(
            IDatabase database,
            ISensitiveDataEncryptionService sensitiveDataEncryptionService,
            IDataKeyService dataKeyService)
        {
            // The constructor does not check the encryption and key services here, because the
            // sensitive data helper throws on null for them.
            _sensitiveDataManipulations = new SensitiveDataManipulations(sensitiveDataEncryptionService, dataKeyService);
            _database = database ?? throw new ArgumentNullException(nameof(database));
            // The store is built on first access to Store, so no cache or collection exists until
            // it is used.
            _store = new Lazy<IEntityStore>(() => LazyDictionaryEntityStore.Build(BuildStore));
        }

#nullable restore

        /// <summary>
        /// Gets the underlying <see cref="IEntityStore"/> that can be used to query the persistence namespace.
        /// </summary>
        public IEntityStore Store => _store.Value;

        /// <summary>
        /// Creates an instance of the database persistence with the provided connection string.
        /// </summary>
        /// <param name="databaseConnectionString">The connection string used to connect to the database.</param>
        /// <returns>An initialized instance of the <see cref="MobiControlPersistence"/> class.</returns>
        public static MobiControlPersistence CreateDatabasePersistence(string databaseConnectionString)
        {
            return CreateDatabasePersistence(DatabaseFactory.CreateDatabase(databaseConnectionString));
        }

        /// <summary>
        /// Creates an instance of the database persistence from the provided <see cref="IDatabase"/> instance.
        /// </summary>
        public static MobiControlPersistence CreateDatabasePersistence(IDatabase database)
        {
            // The key service reads keys and settings from the same database that this persistence
            // instance uses.
            return new MobiControlPersistence(database, new SensitiveDataEncryptionServiceEngine(), CreateDatabaseDataKeyService(database));
        }

#nullable enable

        /// <summary>
        /// Factory method for defining the relationship between the 
        /// <see cref="SensitiveData.SensitiveDataProtectionSettingsProvider"/> and <see cref="DataKeyProvider"/> instances.
        /// </summary>
        /// <param name="database">The database to use to initialize the providers.</param>
        /// <returns>An initialized <see cref="IDataKeyService"/> instance.</returns>
        public static IDataKeyService CreateDatabaseDataKeyService(IDatabase database)
        {
            // Keys and settings are read through their own collections, not through Store, so they
            // do not share its memory cache.
            var dataKeyProvider = new DataKeyProvider(new DataKeyCollection(database));
            var settingsProvider = new SensitiveDataProtectionSettingsProvider(new SettingCollection(database));
            return new DataKeyServiceEngine(dataKeyProvider, settingsProvider);
        }

#nullable restore

        /// <summary>
        /// Runs once, when the lazy store is first read.
        /// </summary>
        private void BuildStore(IEntityStoreBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // A single memory cache is shared by the agent and broker collections, so their cache
            // keys must not collide.
            var memoryStore = new MemoryCache(new MemoryCacheOptions());

            // The broker collection is created once and then shared, so agents resolve brokers
            // through the same cached instance that Store exposes.
            var brokerCollection = new CloudLinkBrokerCachedCollection(
                new CloudLinkBrokerCollection(_database, _sensitiveDataManipulations),
                memoryStore,
                TimeSpan.FromSeconds(30));

            // Each factory returns a new collection, but the broker factory always returns the
            // same instance.
            builder.AddCollection(() => new SettingCollection(_database))
                .AddCollection(() => new InstallLogCollection(_database))
                .AddCollection(() => new DataKeyCollection(_database))
                .AddCollection(() => new CloudLinkAgentCachedCollection(new CloudLinkAgentCollection(_database, _sensitiveDataManipulations, brokerCollection), memoryStore, TimeSpan.FromSeconds(10)))
                .AddCollection(() => brokerCollection);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Helpers;

namespace Dratavo.HelpDesk.Framework.Caching
{
    /// <summary>
    /// Represents the configuration provider which provides CRUD operations with configurations for types marked with the <see cref="ConfigurationSectionAttribute"/>.
    /// Implements caching using the provided provider.
    /// </summary>
    public class CachingConfigurationProvider : DefaultConfigurationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CachingConfigurationProvider));

        /// <summary>
        /// Gets the configuration cache provider.
        /// </summary>
        private IConfigurationCacheProvider ConfigurationCacheProvider { get; }

        private CachingPolicyProvider CachingPolicyProvider { get; } = new CachingPolicyProvider();

        #region Constructor

        /// <summary>
        /// Initializes an instance of the <see cref="CachingConfigurationProvider"/> class.
        /// </summary>
        /// <param name="configurationCacheProvider">The configuration cache provider instance.</param>
        /// <param name="settingsDataProvider">The settings data provider.</param>
        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider,
            ISettingsDataProvider settingsDataProvider)
            : this(configurationCacheProvider, settingsDataProvider, null)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="CachingConfigurationProvider"/> class.
        /// </summary>
        /// <param name="configurationCacheProvider">The configuration cache provider instance.</param>
        /// <param name="settingsDataProvider">The settings data provider.</param>
        /// <param name="asymmetricKey">The asymetric key for credential encryption.</param>
        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider,
            ISettingsDataProvider settingsDataProvider,
            IRsaKey asymmetricKey)
            : this(configurationCacheProvider, settingsDataProvider, asymmetricKey, null, null)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="CachingConfigurationProvider"/> class.
        /// </summary>
        /// <param name="configurationCacheProvider">The configuration cache provider instance.</param>
        /// <param name="settingsDataProvider">The settings data provider.</param>
        /// <param name="asymmetricKey">The asymmetric key for credential encryption.</param>
        /// <param name="groupId">Id of the user group.</param>
        /// <param name="userInfoPublicId">The user info identifier.</param>
        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider, ISettingsDataProvider settingsDataProvider, IRsaKey asymmetricKey, int? groupId, Guid? userInfoPublicId)
            : base(settingsDataProvider, asymmetricKey, groupId, userInfoPublicId)
        {
            this.ConfigurationCacheProvider = configurationCacheProvider;
        }

        #endregion

        /// <inheritdoc/>
        public override T ReadConfiguration<T>(bool skipGroupSpecific)
        {
            Log.TraceBegin();
            var key = BuildKey<T>();

            T configuration;

            // The key already drops the group or user id when the type has no such settings, so
            // all groups share one entry for purely global types.
            if (this.ConfigurationCacheProvider.TryGetValue(key, out var cachedValue))
            {
                configuration = (T)cachedValue;
                Log.DebugFormat(CultureInfo.InvariantCulture, "CP[{0:X}] CCP[{1:X}]: cached config: \r\n{2}\r\nfor {3}", GetHashCode(), ConfigurationCacheProvider.GetHashCode(), global::Dratavo.HelpDesk.Framework.Caching.ConfigurationCacheProvider.SerializeConfiguration(configuration), key);
            }
            else
            {
                // load config 
                configuration = base.ReadConfiguration<T>(skipGroupSpecific);
                Log.DebugFormat(CultureInfo.InvariantCulture, "CP[{0:X}] CCP[{1:X}]: loaded DB config: \r\n{2}\r\nfor {3}", GetHashCode(), ConfigurationCacheProvider.GetHashCode(), global::Dratavo.HelpDesk.Framework.Caching.ConfigurationCacheProvider.SerializeConfiguration(configuration), key);

                // add it to cache
                if (CachingPolicyProvider.IsCacheable<T>())
                {
                    // A value loaded from the store is cached without a message, because other
                    // services can load it themselves.
                    this.ConfigurationCacheProvider.Add(key, configuration, false);
                }
            }

            Log.TraceEnd();
            return configuration;
        }

        /// <summary>
        /// Persists the configuration data and notifies listeners.
        /// </summary>
        /// <typeparam name="T">The type of configuration to be stored.</typeparam>
        /// <param name="configuration">The configuration to be stored.</param>
        public override T UpdateConfiguration<T>(T configuration)
        {
            return UpdateConfiguration(configuration, false);
        }

        /// <inheritdoc/>
        public override T UpdateConfiguration<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId)
        {
            Log.TraceBegin();

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            var key = BuildKey<T>();

            // The store is written first, so a failed write never reaches the cache or other
            // services.
            T updatedConfiguration = base.UpdateConfiguration(configuration, ignoreGroupSettingsWhenNoGroupId);
            // Update cache
            if (this.CachingPolicyProvider.IsCacheable<T>())
            {
                // A cached update publishes a message so other services refresh their copies;
                // non-cacheable types send nothing.
                this.ConfigurationCacheProvider.Add(key, updatedConfiguration, true);
            }

            Log.TraceEnd();
            return updatedConfiguration;
        }

        /// <inheritdoc/>
        public override void DeleteConfiguration(Type configurationType)
        {
            Log.TraceBegin();

            if (configurationType == null)
            {
                throw new ArgumentNullException("configurationType");
            }

            // The key is built before deleting so it matches the entry the cache holds for this
            // group and user.
            var key = BuildKey(configurationType);

            // Delete
            base.DeleteConfiguration(configurationType);

            // Remove from cache
            this.ConfigurationCacheProvider.Remove(key);

            Log.TraceEnd();
        }

        private ConfigurationKey BuildKey(Type type)
        {
            return ConfigurationKey.BuildKey(this.GroupId, this.UserInfoPublicId, type);
        }

        private ConfigurationKey BuildKey<T>() where T : new()
        {
            var type = typeof(T);
            return BuildKey(type);
        }
    }

    /// <summary>
    /// Decides per configuration type whether its values may be kept in memory.
    /// </summary>
    public class CachingPolicyProvider
    {
        /// <summary>
        /// Reflection results are memoized per type and shared by all instances, since a type's
        /// attributes never change at runtime.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, bool> TestedTypesCache = new System.Collections.Concurrent.ConcurrentDictionary<Type, bool>();

        public bool IsCacheable<T>()
        {
            var type = typeof(T);
            return TestedTypesCache.GetOrAdd(type, CheckIfCanCache);
        }

        private bool CheckIfCanCache(Type type)
        {
            // A type is cacheable only when none of its public properties is marked
            // EncryptToStorage, so encrypted settings are always reread through the base provider.
            var result = !(from propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                           let configurationSettingAttribute = propertyInfo.GetCustomAttribute<ConfigurationSettingAttribute>()
                           select configurationSettingAttribute)
                          .Any(configurationSettingAttribute => configurationSettingAttribute?.EncryptToStorage ?? false);
            return result;
        }
    }
}

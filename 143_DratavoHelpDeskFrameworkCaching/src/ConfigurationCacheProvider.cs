/*
 * Holds configuration objects in a concurrent dictionary keyed by ConfigurationKey and keeps
 * copies of it in step across services through a messenger. Add and Remove change the local
 * dictionary and, when ShouldUseMessenger is set, publish a ConfigurationUpdatedMessage whose Data
 * is Json.NET text with embedded type names. HandleDataSourceChanged applies such messages from
 * elsewhere: before deserializing, it checks the type named in the message and every nested
 * "$type" against AssemblyTrustHelper. Each store goes through UpdateCachedValue, which also
 * copies the type's global properties into every cached object of the same runtime type. Values
 * handed out by the indexer and stored by Add are JSON round-trip clones, so callers and the cache
 * never share those instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Helpers;

namespace Dratavo.HelpDesk.Framework.Caching
{
    /// <summary>
    /// Provide configuration caching services.
    /// </summary>
    public class ConfigurationCacheProvider : IConfigurationCacheProvider
    {
        /// <summary>
        /// One logger shared by all instances; it is used only for trace begin and end around
        /// publishing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationCacheProvider));

        /// <summary>
        /// TypeNameHandling.All writes a "$type" entry for every object, so a clone or a received
        /// message comes back as its original runtime type rather than as a JObject.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            Formatting = Formatting.None,
            ContractResolver = new AllPropertiesResolver(),
            Culture = CultureInfo.InvariantCulture
        };

        /// <summary>
        /// Serializer built once from the same settings, so SerializeConfiguration writes exactly
        /// what DeserializeConfiguration and CloneValue read back.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(SerializerSettings);

        /// <summary>
        /// Gets the messenger.
        /// </summary>
        private IMessenger Messenger { get; }

        /// <summary>
        /// The setter exists only so Clear can swap in a fresh dictionary.
        /// </summary>
        private ConcurrentDictionary<ConfigurationKey, object> CachedItems { get; set; } = new ConcurrentDictionary<ConfigurationKey, object>();

        private ConfigurationCacheProviderConfig Configuration { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCacheProvider"/> class.
        /// </summary>
        /// <param name="messenger">Messaging service instance.</param>
        /// <param name="configuration">Configuration provider configuration.</param>
        public ConfigurationCacheProvider(IMessenger messenger, ConfigurationCacheProviderConfig configuration)
        {
            Messenger = messenger;
            // The messenger isn't checked here; it is only used when ShouldUseMessenger is true.
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.ValidateConfiguration();
        }

        private void ValidateConfiguration()
        {
            // ServiceName is required because PublishUpdateMessage builds both message names from
            // it.
            if (string.IsNullOrEmpty(this.Configuration.ServiceName))
            {
                throw new ArgumentException(@"MessageName should be provided");
            }
        }

        #region Indexers

        /// <summary>
        /// Returns a clone, so changes the caller makes to the result do not reach the cached
        /// object; a missing key throws KeyNotFoundException rather than returning null.
        /// </summary>
        public object this[ConfigurationKey index]
        {
            get
            {
                object configuration;
                if (this.CachedItems.TryGetValue(index, out configuration))
                {
                    return CloneValue(configuration);
                }

                throw new KeyNotFoundException();
            }
        }

        #endregion

        #region IConfigurationCacheProvider Members

        public void Add(ConfigurationKey key, object configuration, bool sendUpdates)
        {
            // Cloning first means later changes to the caller's object do not alter the cache, and
            // the same clone is the one published.
            var updatedConfiguration = CloneValue(configuration);
            this.UpdateCachedValue(key, updatedConfiguration);
            // Pass false when loading from the data source, so a bulk load does not send one
            // message per entry.
            if (sendUpdates)
            {
                this.PublishUpdateMessage(Operation.Edit, key, updatedConfiguration);
            }
        }

        private void UpdateCachedValue(ConfigurationKey key, object config)
        {
            // The entry is stored before propagation, so the loop below also visits the new value
            // itself and copies its global properties onto itself.
            this.CachedItems[key] = config;

            // we have to propagate the global settings to all group and user-specific configurations
            // for that type
            if (config != null && ConfigurationKey.TypeDetails.TryGetValue(key.ConfigurationType, out var typeDetails) && typeDetails.HasGlobalSettings)
            {
                // we catch the current configuration and copy the property values into a delegate 
                // for easy invocation
                var copyPropertyDelegates = BuildGlobalSettingsPropertyList(key.ConfigurationType, config);
                // Only objects whose runtime type equals ConfigurationType exactly are updated;
                // subclasses and null entries are skipped. Propagation runs only if BuildKey has
                // already recorded details for the type.
                foreach (var cachedConfig in this.CachedItems.Values)
                {
                    if (cachedConfig != null && cachedConfig.GetType() == key.ConfigurationType)
                    {
                        foreach (var copyPropertyDelegate in copyPropertyDelegates)
                        {
                            copyPropertyDelegate(cachedConfig);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one copier per public instance property whose ConfigurationSettingAttribute is
        /// marked neither group nor user; properties without the attribute are never copied.
        /// </summary>
        private static ICollection<Action<object>> BuildGlobalSettingsPropertyList(Type type, object instance)
        {
            var list = new List<Action<object>>();
            foreach (var propertyInfo in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                var attribute = propertyInfo.GetCustomAttributes(typeof(ConfigurationSettingAttribute), true).FirstOrDefault() as ConfigurationSettingAttribute;
                if (attribute != null && !attribute.IsGroupSetting && !attribute.IsUserSetting)
                {
                    list.Add(BuildPropertyCopier(instance, propertyInfo));
                }
            }

            return list;
        }

        /// <summary>
        /// The copier reads from the source instance each time it runs, not once when it is built.
        /// A reference-typed value is assigned as is, so the source and destination end up sharing
        /// that object.
        /// </summary>
        private static Action<object> BuildPropertyCopier(object instance, PropertyInfo property)
        {
            var propertyClojure = property;
            var instanceClojure = instance;

            return delegate (object destination)
            {
                var value = propertyClojure.GetValue(instanceClojure);
                propertyClojure.SetValue(destination, value);
            };
        }

        /// <inheritdoc />
        public IDictionary<ConfigurationKey, object> GetItems()
        {
            // A new dictionary over the current entries: adding or removing keys in it does not
            // touch the cache, but the values are the cached instances and are not cloned.
            return this.CachedItems.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <inheritdoc />
        public bool Remove(ConfigurationKey key)
        {
            object buffer;
            // The delete message is published whether or not the key was present; the return value
            // only reports the local removal.
            var result = this.CachedItems.TryRemove(key, out buffer);
            this.PublishUpdateMessage<object>(Operation.Delete, key, null);
            return result;
        }

        /// <inheritdoc />
        public bool TryGetValue(ConfigurationKey key, out object value)
        {
            // Unlike the indexer, this hands out the stored instance without cloning it.
            return this.CachedItems.TryGetValue(key, out value);
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Replaces the dictionary instead of clearing it, and publishes nothing, so other
            // services keep their entries.
            this.CachedItems = new ConcurrentDictionary<ConfigurationKey, object>();
        }

        #endregion

        #region IDisposable Members

        /// <inheritdoc/>
        ~ConfigurationCacheProvider()
        {
            // There is nothing to release, so both the finalizer and Dispose end in an empty
            // Dispose(bool).
            this.Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"><c>true</c>, if the dispose action is triggered by developer. <c>false</c>, when initiated from within the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        #region ICacheProvider<ConfigurationKey,Configuration> Members

        /// <inheritdoc />
        public void HandleDataSourceChanged(IMessage message)
        {
            // Any message whose content is not a ConfigurationUpdatedMessage, and any message with
            // null content, is silently ignored.
            if (message is IMessage<ConfigurationUpdatedMessage> casted)
            {
                if (casted.TypedContent != null)
                {
                    this.ProcessUpdateMessage(casted.TypedContent);
                }
            }
        }

        #endregion

        private void ProcessUpdateMessage(ConfigurationUpdatedMessage update)
        {
            // The key is built before the operation is checked. An unresolvable TypeName therefore
            // gives a null type, which the TypeDetails ConcurrentDictionary rejects, even for a
            // delete.
            var key = BuildKey(update);
            switch (update.Operation)
            {
                // The deserialized value may be null when Data is null; it is stored as a null
                // entry and no propagation runs.
                case Operation.Edit:
                    var configuration = DeserializeConfiguration(update);
                    this.UpdateCachedValue(key, configuration);
                    break;

                // Removal here does not publish, so applying a received delete does not echo
                // another message.
                case Operation.Delete:
                    object buffer;
                    this.CachedItems.TryRemove(key, out buffer);
                    break;

                default:
                    // Add is not accepted from incoming messages, although PublishUpdateMessage
                    // sends Add under the Updated name.
                    throw new InvalidOperationException("Only Edit and Delete operations supported");
            }
        }

        /// <summary>
        /// Does nothing beyond trace logging when ShouldUseMessenger is false.
        /// </summary>
        private void PublishUpdateMessage<T>(Operation operation, ConfigurationKey key, T configuration) where T : new()
        {
            Log.TraceBegin();
            if (Configuration.ShouldUseMessenger)
            {
                string messageName;
                switch (operation)
                {
                    // Add and Edit share one message name, so receivers see both as updates.
                    case Operation.Add:
                    case Operation.Edit:
                        messageName = MessageNames.Configurations.Updated(Configuration.ServiceName);
                        break;
                    case Operation.Delete:
                        messageName = MessageNames.Configurations.Deleted(Configuration.ServiceName);
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                var message = BuildMessage(operation, key, configuration);
                // Wait blocks the caller until the publish task finishes; a failed publish
                // surfaces here as an AggregateException after the local cache has already
                // changed.
                this.Messenger.Publish(messageName, message).Wait();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// TypeName uses the assembly-qualified name so Type.GetType on the receiving side can
        /// locate the type outside the calling assembly; a null configuration, as sent by Remove,
        /// leaves Data null.
        /// </summary>
        internal static ConfigurationUpdatedMessage BuildMessage<T>(Operation operation, ConfigurationKey key, T configuration) where T : new()
        {
            return new ConfigurationUpdatedMessage
            {
                Operation = operation,
                GroupId = key.GroupId,
                UserInfoPublicId = key.UserInfoPublicId,
                TypeName = key.ConfigurationType.AssemblyQualifiedName,
                Data = configuration == null ? null : SerializeConfiguration(configuration)
            };
        }

        private static object DeserializeConfiguration(ConfigurationUpdatedMessage update)
        {
            // The message's type must resolve and its assembly must pass IsTrustedAssembly before
            // any JSON is read; otherwise an InvalidOperationException stops the update.
            var type = Type.GetType(update.TypeName);

            if (type == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_TypeNotFound_DeserializationAborted, update.TypeName));
            }

            var assembly = type.Assembly;
            if (!AssemblyTrustHelper.IsTrustedAssembly(assembly))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_AssemblyIsUntrusted_DeserializationAborted, assembly.FullName, type.FullName));
            }

            if (update.Data != null)
            {
                // Checks every nested "$type" first, because TypeNameHandling.All would otherwise
                // let the JSON create types other than the one named in TypeName.
                EnsureAllowedTypeNames(JToken.Parse(update.Data));

                return JsonConvert.DeserializeObject(
                    update.Data,
                    Type.GetType(update.TypeName),
                    SerializerSettings);
            }

            return null;
        }

        private static void EnsureAllowedTypeNames(JToken data)
        {
            // A bare JSON value such as a string or number can't hold a "$type" property, so there
            // is nothing to check.
            if (!(data is JContainer container))
            {
                return;
            }

            // ToList collects the matching properties up front. Each one must name a resolvable
            // type whose assemblies all pass IsInAllowedAssemblies, or the whole message is
            // rejected.
            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type").ToList())
            {
                var typeName = (string)property.Value;
                var type = Type.GetType(typeName);
                if (type == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_TypeNotFound_DeserializationAborted, typeName));
                }

                if (!IsInAllowedAssemblies(type))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.Error_AssemblyIsUntrusted_DeserializationAborted, type.Assembly.FullName, type.FullName));
                }
            }
        }

        private static bool IsInAllowedAssemblies(Type type)
        {
            // Arrays, pointers and by-ref types are judged by their element type: for Foo[], only
            // Foo's assembly is checked.
            if (type.HasElementType)
            {
                return IsInAllowedAssemblies(type.GetElementType());
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                // A closed generic needs its definition and every argument to pass. For
                // List<Foo[]>, that means List<>, then Foo[], then Foo.
                return IsInAllowedAssemblies(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsInAllowedAssemblies);
            }

            return AssemblyTrustHelper.IsTrustedAssembly(type.Assembly);
        }

        private static ConfigurationKey BuildKey(ConfigurationUpdatedMessage update)
        {
            // Goes through ConfigurationKey.BuildKey, so a group or user id the type doesn't use
            // is dropped and the key matches the one the sender stored.
            return ConfigurationKey.BuildKey(update.GroupId, update.UserInfoPublicId, Type.GetType(update.TypeName));
        }

        internal static string SerializeConfiguration<T>(T configuration) where T : new()
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Serializing against typeof(T) with TypeNameHandling.All still writes a root
                // "$type" when T is object, which DeserializeConfiguration relies on to check
                // nested types.
                Serializer.Serialize(writer, configuration, typeof(T));

                return writer.ToString();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Null argument is expected.")]
        private static object CloneValue(object value)
        {
            // Serialize-then-deserialize with type names gives a deep copy of the same runtime
            // type; a null value comes back as null.
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, SerializerSettings), SerializerSettings);
        }
    }

    /// <summary>
    /// Defines content for all properties serialization.
    /// </summary>
    internal class AllPropertiesResolver : DefaultContractResolver
    {
        /// <summary>
        /// Clears Ignored on every member the base resolver would skip, such as one marked
        /// JsonIgnore, so clones and messages carry all of them.
        /// </summary>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            property.Ignored = false;
            return property;
        }
    }

    /// <summary>
    /// Configures the configuration cache provider.
    /// </summary>
    [DataContract]
    public class ConfigurationCacheProviderConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCacheProviderConfig" /> class.
        /// </summary>
        public ConfigurationCacheProviderConfig()
        {
            // Messaging is on by default; it has to be turned off explicitly for a cache that
            // should stay local.
            this.ShouldUseMessenger = true;
        }

        /// <summary>
        /// Gets or sets the name of the service owning the configuration provider.
        /// </summary>.
        [DataMember(Name = "ServiceName")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")]
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable cross service/module synchronization.
        /// </summary>
        /// <value><c>true</c> if cross service/module synchronization is enabled; otherwise, <c>false</c>.</value>
        [DataMember(Name = "ShouldUseMessenger")]
        public bool ShouldUseMessenger { get; set; }
    }

    /// <summary>
    /// Describes the key for the configuration cache - combines user and group identifiers, if applicable for the `ConfigurationType`,
    /// with the configuration type itself.
    /// </summary>
    public struct ConfigurationKey
    {
        /// <summary>
        /// The internal cache of configuration types.
        /// </summary>
        internal static readonly ConcurrentDictionary<Type, ConfigurationTypeDetails> TypeDetails = new ConcurrentDictionary<Type, ConfigurationTypeDetails>();

        /// <summary>
        /// Equality and hashing use only this string, not GroupId, UserInfoPublicId or the Type
        /// object.
        /// </summary>
        private string Key { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationKey" /> struct.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="userInfoPublicId">The user information public identifier.</param>
        /// <param name="type">The type.</param>
        /// <exception cref="ArgumentNullException">type</exception>
        public ConfigurationKey(Nullable<Int32> groupId, Nullable<Guid> userInfoPublicId, Type type)
        {
            this.GroupId = groupId;
            this.UserInfoPublicId = userInfoPublicId;
            this.ConfigurationType = type ?? throw new ArgumentNullException(nameof(type));

            // A null id formats as empty text. For group 5, no user and type FullName "A.B", the
            // key is "5::A.B"; upper-casing makes Guid letter case irrelevant. The type is
            // included by FullName, not by assembly.
            this.Key = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", this.GroupId, this.UserInfoPublicId, this.ConfigurationType.FullName).ToUpperInvariant();
        }

        /// <summary>
        /// Gets the group identifier.
        /// </summary>
        public Nullable<Int32> GroupId { get; }

        /// <summary>
        /// Gets the user information public identifier.
        /// </summary>
        public Nullable<Guid> UserInfoPublicId { get; }

        /// <summary>
        /// Gets the configuration type.
        /// </summary>
        public Type ConfigurationType { get; }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="ConfigurationKey"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }


        public override string ToString()
        {
            return this.Key;
        }

        public override bool Equals(object obj)
        {
            var result = false;
            // A default(ConfigurationKey) has a null Key; two such keys count as equal here.
            if (obj is ConfigurationKey casted)
            {
                var second = casted;
                result = (this.Key == null && second.Key == null) || (this.Key != null && this.Key.Equals(second.Key, StringComparison.Ordinal));
            }

            return result;
        }

        /// <summary>
        /// Unlike Equals, this compares Key without a null check.
        /// </summary>
        public static bool operator ==(ConfigurationKey a, ConfigurationKey b)
        {
            return a.Key.Equals(b.Key, StringComparison.Ordinal);
        }

        public static bool operator !=(ConfigurationKey a, ConfigurationKey b) => !(a == b);

        public static ConfigurationKey BuildKey(int? groupId, Guid? userInfoPublicId, Type type)
        {
            // Type details are computed once per type and reused; the key stores them before
            // anything reads TypeDetails in UpdateCachedValue.
            var typeDetails = TypeDetails.GetOrAdd(type, configType => GetConfigurationTypeDetails(configType));

            // A type with no group-scoped property ignores groupId. For example, BuildKey(5, null,
            // T) for a purely global T gives the same key as BuildKey(null, null, T).
            if (!typeDetails.HasGroupSettings)
            {
                groupId = null;
            }

            if (!typeDetails.HasUserSettings)
            {
                userInfoPublicId = null;
            }

            return new ConfigurationKey(groupId, userInfoPublicId, type);
        }

        private static ConfigurationTypeDetails GetConfigurationTypeDetails(Type configType)
        {
            var typeDetails = new ConfigurationTypeDetails();

            // Inherited public properties count too, and attributes are read with inheritance.
            foreach (var propertyInfo in configType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof(ConfigurationSettingAttribute), true);
                foreach (ConfigurationSettingAttribute attribute in attributes)
                {
                    if (attribute.IsGroupSetting)
                    {
                        typeDetails.HasGroupSettings = true;
                    }

                    if (attribute.IsUserSetting)
                    {
                        typeDetails.HasUserSettings = true;
                    }

                    // An attribute with neither flag set marks the property as global; one that
                    // sets both flags counts as group and user but not global.
                    if (!attribute.IsGroupSetting && !attribute.IsUserSetting)
                    {
                        typeDetails.HasGlobalSettings = true;
                    }
                }
            }

            return typeDetails;
        }

        /// <summary>
        /// Describes various elements of how the configuration type is used.
        /// </summary>
        internal class ConfigurationTypeDetails
        {
            /// <summary>
            /// Whether any properties in the type have no specified setting type.
            /// </summary>
            public bool HasGlobalSettings { get; set; }

            /// <summary>
            /// Whether any properties in the type are based on group-specific settings.
            /// </summary>
            public bool HasGroupSettings { get; set; }

            /// <summary>
            /// Whether any properties in the type are based on user-specific settings.
            /// </summary>
            public bool HasUserSettings { get; set; }
        }
    }

    /// <summary>
    /// Configuraiton updated notification message.
    /// </summary>
    public class ConfigurationUpdatedMessage
    {
        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public Operation Operation { get; set; }

        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>The group identifier.</value>
        public Nullable<Int32> GroupId { get; set; }

        /// <summary>
        /// Gets or sets the user information public identifier.
        /// </summary>
        /// <value>The user information public identifier.</value>
        public Nullable<Guid> UserInfoPublicId { get; set; }

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")]
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data { get; set; }
    }
}

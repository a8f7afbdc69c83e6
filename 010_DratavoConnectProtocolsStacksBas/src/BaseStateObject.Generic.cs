using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Generic, mutable state object that tracks runtime state across all API instances for an Engine (Common Engine).
    /// 
    /// Developers are encouraged to use this class as basis for tracking engine runtime state. 
    /// </summary>
    /// <typeparam name="TApiDefinitions"></typeparam>
    /// <typeparam name="TSettings"></typeparam>
    /// <typeparam name="TClusterSettings"></typeparam>
    public abstract class BaseStateObject<TApiDefinitions, TSettings, TClusterSettings> : BaseStateObject
        where TApiDefinitions : BaseApiDefinitions
        where TSettings : SettingsNG
        where TClusterSettings : BaseClusterSettingsNG
    {
        /// <summary>
        /// Gets the API definitions associated with the specified identifier and cast to the type defined in TApiDefinitions type parameter.
        /// </summary>
        /// <param name="apiId">
        /// The unique identifier for the API definition to retrieve. Cannot be null or empty.
        /// </param>
        /// <returns>
        /// An instance of <typeparamref name="TApiDefinitions"/> that corresponds to the specified API identifier.
        /// </returns>
        public TApiDefinitions GetApiDefinitions(string apiId) => GetApiDefinitions<TApiDefinitions>(apiId);

        /// <summary>
        /// Gets all <see cref="BaseApiDefinitions"/> instances. 
        /// Each returned instance is of type <typeparamref name="TApiDefinitions"/>. Use LINQ methods to filter the collection as needed.
        /// </summary>
        /// <returns>
        /// An IEnumerable of <see cref="BaseApiDefinitions"/> objects representing all available API definitions.
        /// </returns>
        public IEnumerable<TApiDefinitions> GetAllApiDefinitions() => GetAllApiDefinitions<TApiDefinitions>();

        /// <summary>
        /// Returns the settings instance for the specified API instance.
        /// The settings instance is cast to the type defined in TSettings type parameter. 
        /// Each API instance has its own settings instance.
        /// </summary>
        /// <param name="apiId">
        /// The unique identifier for the API whose settings are to be retrieved. Must not be null or empty.
        /// </param>
        /// <param name="apiInstanceId">
        /// The unique identifier for the API instance whose settings are to be retrieved. Must not be null or empty.
        /// </param>
        /// <returns>An instance of <typeparamref name="TSettings"/> if the settings exist for the specified API and instance; otherwise, <see langword="null"/>.</returns>
        public TSettings GetSettings(string apiId, string apiInstanceId)
        {
            // The base lookup returns a SettingsNG; an instance of another type yields null here
            // rather than throwing, so callers must null-check.
            return base.GetSettings(apiId, apiInstanceId) as TSettings;
        }

        /// <summary>
        /// Gets all <see cref="SettingsNG"/> instances. 
        /// Each returned instance is of type <typeparamref name="TSettings"/>. Use LINQ methods to filter the collection as needed.
        /// </summary>
        /// <returns></returns>
        public List<TSettings> GetAllSettings()
        {
            // Order follows the concurrent dictionary's enumeration, which is not guaranteed to be
            // stable between calls.
            return ApiSettingsDictionary.Select(kvp => kvp.Value as TSettings).ToList();
        }

        /// <summary>
        /// Gets all <see cref="SettingsNG"/> instances belonging to the provided API.
        /// </summary>
        /// <param name="apiId">The API identifier whose settings should be returned</param>
        /// <returns></returns>
        public List<TSettings> GetAllSettingsForApi(string apiId)
        {
            // Keys are (apiId, apiInstanceId) tuples; the match on Item1 is an exact,
            // case-sensitive string comparison.
            return ApiSettingsDictionary.Where(kvp => kvp.Key.Item1 == apiId).Select(kvp => kvp.Value as TSettings).ToList();
        }

        /// <summary>
        /// Finds a single <see cref="SettingsNG"/> instance by applying the provided predicate to the settings of the API with the specified identifier.
        /// </summary>
        /// <param name="apiId">
        /// The unique identifier for the API whose settings will be searched. Cannot be null or empty.
        /// </param>
        /// <param name="predicate">
        /// A function to test each <typeparamref name="TSettings"/> object for a condition. The function should return <see langword="true"/> for the matching settings.
        /// </param>
        /// <returns>
        /// The first <typeparamref name="TSettings"/> that matches the predicate if found; otherwise, <see langword="null"/>.
        /// </returns>
        public TSettings FindSettingsForApi(string apiId, Func<TSettings, bool> predicate)
        {
            // The predicate receives the cast value, so it must tolerate null if the dictionary
            // ever holds a non-TSettings entry.
            return ApiSettingsDictionary.Where(kvp => kvp.Key.Item1 == apiId).Select(kvp => kvp.Value as TSettings).FirstOrDefault(predicate);
        }

        /// <summary>
        /// Gets the cluster settings associated with the current application context.
        /// </summary>
        public TClusterSettings ClusterSettings => base.ClusterSettings as TClusterSettings;

        /// <summary>
        /// Only stores settings of the engine's own TSettings type, so the typed getters above can
        /// cast without loss.
        /// </summary>
        public override void AddOrUpdateSettings(string apiId, string apiInstanceId, SettingsNG settings)
        {
            // Blank identifiers or a settings object of another type are silently ignored; no
            // exception and no log, so a wrong type simply leaves the old entry in place.
            if (string.IsNullOrWhiteSpace(apiId) || string.IsNullOrWhiteSpace(apiInstanceId) || settings is not TSettings tSettings)
            {
                return;
            }
            // Indexer assignment replaces any existing entry for the same (apiId, apiInstanceId)
            // pair, so repeated calls keep only the last settings.
            ApiSettingsDictionary[(apiId, apiInstanceId)] = tSettings;
        }
    }
}

/*
 * Reads, updates and merges JSON settings files with System.Text.Json nodes. A read resolves a
 * path to a .json file, or to appsettings.json beside an executable. It parses the file allowing
 * comments, trailing commas and case-insensitive names, then looks each key up under a root
 * section, giving null or default when anything is missing. The single-key, typed and text
 * variants all go through the dictionary overload. Updates and deletes load the whole file through
 * GetConfigObject, change nodes and rewrite the file indented. Merges fold a new file into an
 * existing one, keeping existing values except for whitelisted paths, and fall back to copying the
 * new file when merging cannot proceed.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;
using System.Text.Json;
using System.Text.Json.Nodes;
using ResultParameters = System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>;
namespace Dratavo.IoT.Common.Json
{
    public class JsonConfig
    {
        private readonly ILogWrapper Log;

        /// <summary>
        /// Every JsonNode.Parse call here shares these options, so comments and trailing commas are
        /// tolerated on read. Comments are not written back, so any update drops them.
        /// </summary>
        private static readonly JsonDocumentOptions jsonDocumentOptions = new()
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Compared as a bare suffix without a dot, so any path ending in "json" counts as a JSON
        /// file.
        /// </summary>
        public const string JsonFileExtension = "json";
        public const string DefaultFileName = $"appsettings.{JsonFileExtension}";
        public const string DefaultDbFileName = $"dbappsettings.{JsonFileExtension}";
        public const string AppSettingsConfigRoot = "AppSettings";
        public const string ManagementServiceConfigComponentId = "ManagementServer";
        public const string ManagementServiceDbConfigComponentId = $"{ManagementServiceConfigComponentId}.Database";

        public JsonConfig(ILogWrapper log)
        {
            Log = log;
        }

        public static JsonConfig Create() =>
            new JsonConfig(Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType).Wrap());

        public string ExtractSettingFromJsonFile(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            return ExtractSettingFromJsonFile<string>(appConfigPath, settingKey, configRoot);
        }

        /// <summary>
        /// Returns default(T) when the file, section or key is missing. GetValue throws if the node
        /// is an object or array, or if its value cannot convert to T.
        /// </summary>
        public T ExtractSettingFromJsonFile<T>(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            var node = ExtractSettingJsonNode(appConfigPath, settingKey, configRoot);
            if (node == null)
            {
                return default;
            }

            return node.GetValue<T>();
        }

        /// <summary>
        /// Each distinct non-null key appears in the result, with default(T) for keys that were not
        /// found.
        /// </summary>
        public Dictionary<string, T> ExtractSettingFromJsonFile<T>(string appConfigPath, IEnumerable<string> settingKey, string configRoot = AppSettingsConfigRoot)
        {
            return ExtractSettingJsonNode(appConfigPath, settingKey, configRoot)
                .ToDictionary(x => x.Key, x => x.Value == null ? default(T) : x.Value.GetValue<T>());
        }

        /// <summary>
        /// Returns the node's compact JSON text, so a string setting comes back quoted. Returns an
        /// empty string when nothing was found.
        /// </summary>
        public string ExtractSettingAsJsonTextFromJsonFile(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            var node = ExtractSettingJsonNode(appConfigPath, settingKey, configRoot);
            if (node == null)
            {
                return string.Empty;
            }

            return node.ToJsonString();
        }

        public JsonNode ExtractSettingJsonNode(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            // A null key is filtered out downstream, leaving an empty dictionary and a null
            // result.
            return ExtractSettingJsonNode(appConfigPath, new[] { settingKey }, configRoot).Values.FirstOrDefault();
        }

        public Dictionary<string, JsonNode> ExtractSettingJsonNode(string appConfigPath, IEnumerable<string> settingKeys, string configRoot = AppSettingsConfigRoot)
        {
            if (appConfigPath == null)
            {
                return new Dictionary<string, JsonNode>();
            }

            string parsedConfigPath;
            if (appConfigPath.EndsWith(JsonFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                // It's a json file
                if (!File.Exists(appConfigPath))
                {
                    return new Dictionary<string, JsonNode>();
                }

                parsedConfigPath = appConfigPath;
            }
            else
            {
                // not a json file => treat as an exe
                var jsonPath = Path.Combine(Path.GetDirectoryName(appConfigPath) ?? string.Empty, DefaultFileName);
                if (!File.Exists(jsonPath))
                {
                    return new Dictionary<string, JsonNode>();
                }

                parsedConfigPath = jsonPath;
            }

            var appConfigJson = File.ReadAllText(parsedConfigPath);
            // Malformed JSON throws here and is not caught, unlike a missing file, which returns
            // an empty result.
            var configJObject = JsonNode.Parse(appConfigJson,  new JsonNodeOptions(){ PropertyNameCaseInsensitive = true }, jsonDocumentOptions);

            // Null keys are dropped and duplicates removed, so ToDictionary cannot hit a repeated
            // key. Distinct is case-sensitive, so "Port" and "port" both stay even though lookups
            // ignore case. Missing sections or keys map to null.
            return settingKeys
                .Where(x => x != null)
                .Distinct()
                .Select(x => (x, configJObject?.GetPropertyValue(configRoot)?.GetPropertyValueByPath(x)))
                .ToDictionary(tuple => tuple.Item1, tuple => tuple.Item2);
        }

        /// <summary>
        /// Both overloads only choose the file through Paths.GetPathForAppConfigJson, optionally
        /// per component, and then defer to UpdateJsonConfigFile.
        /// </summary>
        public void UpdateJsonConfigFileInProgramData(Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            var appConfigPath = Paths.GetPathForAppConfigJson();
            UpdateJsonConfigFile(appConfigPath, configOverrides, configRoot);
        }

        public void UpdateJsonConfigFileInProgramData(string component, Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            var appConfigPath = Paths.GetPathForAppConfigJson(component);
            UpdateJsonConfigFile(appConfigPath, configOverrides, configRoot);
        }

        /// <summary>
        /// An empty configRoot makes keys relative to the document itself. The file is written only
        /// after every override has been applied, so any failure leaves it unchanged.
        /// </summary>
        public void UpdateJsonConfigFile(string appConfigPath, Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            var configObject = GetConfigObject(appConfigPath);
            var configValues = string.IsNullOrEmpty(configRoot) ? configObject : configObject?.GetPropertyValue(configRoot);

            foreach (var config in configOverrides)
            {
                Log.Debug($"  {config.Key} = {config.Value}");
                try
                {
                    // An empty key throws so that it passes through the shared catch, which logs
                    // and rethrows a plain Exception carrying only the original message.
                    if (string.IsNullOrEmpty(config.Key))
                    {
                        throw new InvalidOperationException($"Invalid key: {config.Key}");
                    }

                    var jsonValue = configValues?.GetOrCreateJsonValueFromPath(config.Key);
                    // When the root section is absent, configValues is null and every override is
                    // skipped silently. The file is still rewritten from the parsed document.
                    jsonValue?.Replace(config.Value);
                }
                catch (Exception exc)
                {
                    Log.Error("Invalid key value pairs in ConfigOverride");
                    throw new Exception(exc.Message);
                }
            }

            var output = configObject.ToJsonString(new JsonSerializerOptions() { WriteIndented = true, });
            File.WriteAllText(appConfigPath, output);
        }

        /// <summary>
        /// Folds newFilePath into existingFilePath in place. Throws on empty paths or a missing new
        /// file. Copies the new file over when the existing one is absent, when either file fails
        /// to read or parse, or when merging throws.
        /// </summary>
        public void MergeJsonConfigFiles(string newFilePath, string existingFilePath, HashSet<string> overwriteKeys)
        {
            void Overwrite()
            {
                File.Copy(newFilePath, existingFilePath, true);
            }

            if (string.IsNullOrEmpty(newFilePath) || string.IsNullOrEmpty(existingFilePath) || !File.Exists(newFilePath))
            {
                Log.Error("Could not merge app settings JSON files. Invalid path");
                Log.Debug($"Existing app settings file path = {existingFilePath}");
                Log.Debug($"File with new app settings path = {newFilePath}");
                throw new Exception("Could not merge app settings JSON files. Invalid path");
            }

            // if existing doesn't exist, we just write the whole file
            if (!File.Exists(existingFilePath))
            {
                Overwrite();
                return;
            }

            // merge the two jsons
            if (!TryParseJsonConfigFromFilePath(existingFilePath, out var originalConfig) || !TryParseJsonConfigFromFilePath(newFilePath, out var newConfig))
            {
                Log.Error("Could not parse app settings JSON files. Skipping merge. Falling back to overwrite");
                Overwrite();
                return;
            }

            // Bare keys are scoped to the AppSettings section to match the full paths that
            // MergeJson builds. For example, "Port" becomes "AppSettings:Port", while
            // "Serilog:MinimumLevel" is kept as is. Matching ignores case.
            var overWriteKeys = overwriteKeys.Select(x => !x.Contains(':') ? $"{AppSettingsConfigRoot}:{x}" : x)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            try
            {
                var merged = MergeJson(originalConfig, newConfig, overWriteKeys);

                File.WriteAllText(existingFilePath, merged.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception exc)
            {
                Log.Error("Error in app settings json file migration to DB. Could not merge configs", exc);
                Log.Debug("Falling back to overwrite");
                Overwrite();
            }
        }

        private bool TryParseJsonConfigFromFilePath(string filePath, out JsonObject? parsed)
        {
            try
            {
                var originalAppConfig = File.ReadAllText(filePath);
                return TryParseJsonConfig(originalAppConfig, out parsed);
            }
            catch (Exception exc)
            {
                Log.Error($"Could not read the config file. Path = {filePath}", exc);
                parsed = null;
                return false;
            }
        }

        /// <summary>
        /// A literal null document deserializes to null and counts as a failure. Only JsonException
        /// is caught; other exceptions propagate.
        /// </summary>
        private bool TryParseJsonConfig(string textJson, out JsonObject? parsed)
        {
            var deserializeOptions = new JsonSerializerOptions
            {
                AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip
            };

            try
            {
                var config = JsonSerializer.Deserialize<JsonObject>(textJson, deserializeOptions);
                if (config == null)
                {
                    parsed = null;
                    return false;
                }
                
                parsed = config;
                return true;
            }
            catch (JsonException exc)
            {
                Log.Error("Error when parsing app settings json file", exc);
                parsed = null;
                return false;
            }
        }

        /// <summary>
        /// Text variant of the merge. On any parse or merge failure it returns jsonOriginal
        /// unchanged. Output is compact unless options say otherwise.
        /// </summary>
        public string MergeJson(string jsonOriginal, string jsonUpdates, HashSet<string> overwriteKeys, JsonSerializerOptions? options = null)
        {
            if (!TryParseJsonConfig(jsonOriginal, out var parsedOriginal) || !TryParseJsonConfig(jsonUpdates, out var parsedUpdates))
            {
                Log.Error("Could not merge 2 json texts. Returning original");
                return jsonOriginal;
            }

            try
            {
                return MergeJson(parsedOriginal, parsedUpdates, overwriteKeys).ToJsonString(options ?? JsonSerializerOptions.Default);
            }
            catch (Exception exc)
            {
                Log.Error("Could not merge 2 json texts. Returning original", exc);
                return jsonOriginal;
            }
        }

        /// <summary>
        /// Checks only the first non-whitespace character, so "{not json" counts as JSON. This is a
        /// quick shape test, not validation.
        /// </summary>
        public static bool IsJson(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            return value.StartsWith("{") || value.StartsWith("[");
        }

        /// <summary>
        /// Merges newConfig into original, mutating and returning it. Properties only in original
        /// stay, properties only in newConfig are added, and objects present in both are merged
        /// recursively. Anything else, including arrays and mismatched kinds, keeps the original
        /// value unless its full colon path is in overwriteKeys. Example: original
        /// {"AppSettings":{"Port":1,"Host":"a"}} merged with new
        /// {"AppSettings":{"Port":2,"Mode":"x"}} and key "AppSettings:Port" gives Port 2, Host a,
        /// Mode x. Without that key, Port stays 1.
        /// </summary>
        public static JsonObject MergeJson(JsonObject original, JsonObject newConfig, HashSet<string> overwriteKeys, string currentPath = "")
        {
            // it's heavily recursive, would be difficult to use stack
            foreach (var newData in newConfig)
            {
                var newPropertyName = newData.Key;
                // we need the full path, property names alone are not unique, they might be nested differently
                var newPropertyFullPath = string.IsNullOrEmpty(currentPath) ? newPropertyName : $"{currentPath}:{newPropertyName}";
                var newPropertyValue = newData.Value;

                // if it doesn't exist in the original, we just copy it
                var originalPropertyExists = original.TryGetPropertyValue(newPropertyName, out var oldPropertyValue);
                if (!originalPropertyExists)
                {
                    // DeepClone is needed because a JsonNode can belong to only one parent;
                    // attaching the node from newConfig directly would throw.
                    original[newPropertyName] = newPropertyValue?.DeepClone();
                    continue;
                }

                // if both properties are objects, we need to merge recursively
                if (oldPropertyValue is JsonObject oldPropertyValueObject && newPropertyValue is JsonObject newPropertyValueObject)
                {
                    // merge recursively
                    MergeJson(oldPropertyValueObject, newPropertyValueObject, overwriteKeys, newPropertyFullPath);
                    continue;
                }

                // otherwise we just update it if it's on our white-list
                if (overwriteKeys.Contains(newPropertyFullPath))
                {
                    original[newPropertyName] = newPropertyValue?.DeepClone();
                }
            }

            return original;
        }

        /// <summary>
        /// Removes one key under configRoot, or at the top level when configRoot is blank, and
        /// rewrites the file. Unlike reads, the key goes through GetPropertyValue rather than the
        /// path lookup. Every exception is logged and swallowed, so callers are not told about
        /// missing files or bad JSON.
        /// </summary>
        public void DeleteJsonConfigValue(string appConfigPath, string configKey, string configRoot = AppSettingsConfigRoot)
        {
            try
            {
                var configObject = GetConfigObject(appConfigPath);
                var configValue = !string.IsNullOrWhiteSpace(configRoot) ? configObject.GetPropertyValue(configRoot)?.GetPropertyValue(configKey) : configObject.GetPropertyValue(configKey);
                if (configValue == null)
                {
                    Log.Debug($"Config item {configKey} not found in app config, no need to delete it");
                    return;
                }

                Log.Debug($"Removing item {configKey} from app config");
                configValue.Remove();

                var output = configObject.ToJsonString(new JsonSerializerOptions() { WriteIndented = true, });
                File.WriteAllText(appConfigPath, output);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when deleting JSON config item {configKey}", ex);
            }
        }

        /// <summary>
        /// Reads and parses the whole file with case-insensitive names. Both read and parse errors
        /// are logged and rethrown with their original stack. A document that is literally null
        /// yields null.
        /// </summary>
        private JsonNode? GetConfigObject(string appConfigPath)
        {
            string appConfigJson;
            try
            {
                appConfigJson = File.ReadAllText(appConfigPath);
            }
            catch (Exception ex)
            {
                Log.Error($"can not open exe config by the path: {appConfigPath}", ex);
                throw;
            }

            try
            {
                return JsonNode.Parse(appConfigJson, new JsonNodeOptions() { PropertyNameCaseInsensitive = true }, jsonDocumentOptions);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to parse app settings config at path: {appConfigPath}", ex);
                throw;
            }
        }
    }
}

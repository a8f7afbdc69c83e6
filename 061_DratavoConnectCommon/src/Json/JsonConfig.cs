/*
 * Reads, updates, deletes and merges settings held in JSON configuration files. Reads parse the
 * whole file, skipping comments, allowing trailing commas and ignoring the case of property names,
 * then look each key up below a root section, AppSettings by default. Every read overload ends in
 * the dictionary-based ExtractSettingJsonNode. Updates and deletes load the document through
 * GetConfigObject, change it in memory and rewrite the file indented. Merges add keys that only
 * the newer file has, recurse into nested objects, and replace an existing value only when its
 * colon-joined path is listed. When a file merge can't proceed, the newer file is copied over the
 * existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Json
{
    public class JsonConfig
    {
        private readonly ILogWrapper Log;

        // useful in case when we need to extract all configs from json files 
        // e.g. migration of appsettings.json to sql database
        private static readonly JsonDocumentOptions jsonDocumentOptions = new()
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// It has no leading dot and is matched with a case-insensitive EndsWith, so
        /// "C:\svc\settings.JSON" counts as a JSON path and is used as given.
        /// </summary>
        public const string JsonFileExtension = "json";
        public const string DefaultFileName = "appsettings.json";
        public const string DefaultDbFileName = "dbappsettings.json";
        /// <summary>
        /// This is the default section for reads and writes. MergeJsonConfigFiles also puts it in
        /// front of any overwrite key that has no colon.
        /// </summary>
        public const string AppSettingsConfigRoot = "AppSettings";

        public const string ManagementServiceConfigComponentId = "ManagementServer";
        public const string ManagementServiceDbConfigComponentId = ManagementServiceConfigComponentId + ".Database";

        public JsonConfig(ILogWrapper log)
        {
            Log = log;
        }

        public static JsonConfig Create()
        {
            // The logger comes from the Serilog static logger, with JsonConfig as its source
            // context.
            return new JsonConfig(Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType).Wrap());
        }

        public string ExtractSettingFromJsonFile(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            return ExtractSettingFromJsonFile<string>(appConfigPath, settingKey, configRoot);
        }

        /// <summary>
        /// A missing file, section or key gives default(T), for example null or 0. A node that
        /// exists but can't be read as T makes GetValue throw.
        /// </summary>
        public T ExtractSettingFromJsonFile<T>(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            var tokenValue = ExtractSettingJsonNode(appConfigPath, settingKey, configRoot);
            return tokenValue is null ? default : tokenValue.GetValue<T>();
        }

        /// <summary>
        /// Keys that aren't found map to default(T). Null and repeated keys are dropped before the
        /// dictionary is built.
        /// </summary>
        public Dictionary<string, T> ExtractSettingFromJsonFile<T>(string appConfigPath, IEnumerable<string> settingKey, string configRoot = AppSettingsConfigRoot)
        {
            return ExtractSettingJsonNode(appConfigPath, settingKey, configRoot)
                .ToDictionary(x => x.Key, x => x.Value is null ? default : x.Value.GetValue<T>());
        }

        public string ExtractSettingAsJsonTextFromJsonFile(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            var jsonNode = ExtractSettingJsonNode(appConfigPath, settingKey, configRoot);
            // A missing setting gives an empty string rather than null. An object or array comes
            // back as compact JSON text.
            return jsonNode is null ? string.Empty : jsonNode.ToJsonString();
        }

        public JsonNode ExtractSettingJsonNode(string appConfigPath, string settingKey, string configRoot = AppSettingsConfigRoot)
        {
            // The key is wrapped in a one-element collection. A null key is filtered out below,
            // which leaves an empty dictionary, so FirstOrDefault returns null.
            return ExtractSettingJsonNode(appConfigPath, [settingKey], configRoot).Values.FirstOrDefault();
        }

        /// <summary>
        /// A path ending in "json" is read as given. Any other path is treated as a file in a
        /// directory, and appsettings.json beside it is read instead, so "C:\svc\app.exe" resolves
        /// to "C:\svc\appsettings.json". A null path or a missing file returns an empty dictionary,
        /// but malformed JSON makes JsonNode.Parse throw.
        /// </summary>
        public Dictionary<string, JsonNode> ExtractSettingJsonNode(string appConfigPath, IEnumerable<string> settingKeys, string configRoot = AppSettingsConfigRoot)
        {
            if (appConfigPath == null)
                return new Dictionary<string, JsonNode>();

            string path;
            if (appConfigPath.EndsWith(JsonFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!File.Exists(appConfigPath))
                    return new Dictionary<string, JsonNode>();

                path = appConfigPath;
            }
            else
            {
                var defaultConfigPath = Path.Combine(Path.GetDirectoryName(appConfigPath) ?? string.Empty, DefaultFileName);
                if (!File.Exists(defaultConfigPath))
                    return new Dictionary<string, JsonNode>();

                path = defaultConfigPath;
            }

            var json = File.ReadAllText(path);

            // Property names are case-insensitive, so "port" finds "Port". The literal text "null"
            // parses to a null node, which is why the lookups below use ?.
            var configJObject = JsonNode.Parse(json, new JsonNodeOptions { PropertyNameCaseInsensitive = true }, jsonDocumentOptions);

            // Nulls are removed and duplicates dropped before ToDictionary, which would otherwise
            // throw on a repeated key. Distinct compares with case, so "Port" and "port" are both
            // kept. Each key is resolved as a path inside the root section, and a key with no
            // match maps to null.
            return settingKeys.Where(x => x != null).Distinct().Select(x => (Key: x, Config: configJObject?.GetPropertyValue(configRoot)?.GetPropertyValueByPath(x))).ToDictionary(x => x.Key, x => x.Config);
        }

        public void UpdateJsonConfigFileInProgramData(Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            // The target file is the one Paths.GetPathForAppConfigJson returns.
            UpdateJsonConfigFile(Paths.GetPathForAppConfigJson(), configOverrides, configRoot);
        }

        public void UpdateJsonConfigFileInProgramData(string component, Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            UpdateJsonConfigFile(Paths.GetPathForAppConfigJson(component), configOverrides, configRoot);
        }

        /// <summary>
        /// An empty configRoot makes the keys relative to the document root. Each key is resolved,
        /// and created if needed, through GetOrCreateJsonValueFromPath before its string value is
        /// applied.
        /// </summary>
        public void UpdateJsonConfigFile(string appConfigPath, Dictionary<string, string> configOverrides, string configRoot = AppSettingsConfigRoot)
        {
            var settings = GetConfigObject(appConfigPath);
            var section = string.IsNullOrEmpty(configRoot) ? settings : settings?.GetPropertyValue(configRoot);
            foreach (var pair in configOverrides)
            {
                Log.Debug($"  {pair.Key} = {pair.Value}");
                try
                {
                    // Any failure for a pair is logged and rethrown as a new Exception carrying
                    // only the message. That ends the loop before the write at the bottom, so the
                    // file keeps none of the overrides from the call.
                    if (string.IsNullOrEmpty(pair.Key))
                        throw new InvalidOperationException("Invalid key: " + pair.Key);

                    var jValue = section.GetOrCreateJsonValueFromPath(pair.Key);
                    jValue?.Replace(pair.Value);
                }
                catch (Exception e)
                {
                    Log.Error("Invalid key value pairs in ConfigOverride");
                    throw new Exception(e.Message);
                }
            }

            // The whole document is serialized here, not just the section, and it replaces the
            // file's contents.
            string updatedJsonText = settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(appConfigPath, updatedJsonText);
        }

        /// <summary>
        /// The merged result always ends up in existingFilePath. newFilePath is only read, or
        /// copied.
        /// </summary>
        public void MergeJsonConfigFiles(string newFilePath, string existingFilePath, HashSet<string> overwriteKeys)
        {
            void Overwrite()
            {
                File.Copy(newFilePath, existingFilePath, true);
            }

            // Empty paths or a missing new file throw. A missing existing file is not an error:
            // the new file is simply copied into place.
            if (string.IsNullOrEmpty(newFilePath)
                || string.IsNullOrEmpty(existingFilePath)
                || !File.Exists(newFilePath))
            {
                Log.Error("Could not merge app settings JSON files. Invalid path");
                Log.Debug($"Existing app settings file path = {existingFilePath}");
                Log.Debug($"File with new app settings path = {newFilePath}");
                throw new Exception("Could not merge app settings JSON files. Invalid path");
            }

            if (!File.Exists(existingFilePath))
            {
                Overwrite();
                return;
            }

            // If either file can't be read or parsed as a JSON object, the copy discards every
            // existing setting.
            if (!TryParseJsonConfigFromFilePath(existingFilePath, out var existingJsonConfig)
                || !TryParseJsonConfigFromFilePath(newFilePath, out var newJsonConfig))
            {
                Log.Error("Could not parse app settings JSON files. Skipping merge. Falling back to overwrite");
                Overwrite();
                return;
            }

            // Keys without a colon are taken to be under AppSettings, so "LogLevel" becomes
            // "AppSettings:LogLevel" while "Logging:Level" stays as it is. The set ignores case,
            // and MergeJson's Contains uses this comparer.
            var updatedOverwriteKeys = overwriteKeys
                .Select(x =>
                    x.Contains(':')
                        ? x
                        : AppSettingsConfigRoot + ":" + x
                    )
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            try
            {
                // MergeJson changes existingJsonConfig in place, and that object is then written
                // back indented.
                var result = MergeJson(existingJsonConfig, newJsonConfig, updatedOverwriteKeys, "");
                File.WriteAllText(existingFilePath, result.ToJsonString(new JsonSerializerOptions() { WriteIndented = true }));
            }
            catch (Exception ex)
            {
                Log.Error("Error in app settings json file migration to DB. Could not merge configs", ex);
                Log.Debug("Falling back to overwrite");
                Overwrite();
            }
        }

        /// <summary>
        /// Read errors are logged and reported as false instead of being thrown.
        /// </summary>
        private bool TryParseJsonConfigFromFilePath(string filePath, out JsonObject parsed)
        {
            try
            {
                var txt = File.ReadAllText(filePath);
                return TryParseJsonConfig(txt, out parsed);
            }
            catch (Exception ex)
            {
                Log.Error($"Could not read the config file. Path = {filePath}", ex);
                parsed = null;
                return false;
            }
        }

        /// <summary>
        /// Deserializing to JsonObject gives null for the text "null", reported as false. JSON that
        /// isn't an object, such as an array, or malformed text throws JsonException, which is also
        /// reported as false.
        /// </summary>
        private bool TryParseJsonConfig(string textJson, out JsonObject parsed)
        {
            var options = new JsonSerializerOptions
            {
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };

            try
            {
                var parsedJson = JsonSerializer.Deserialize<JsonObject>(textJson, options);
                if (parsedJson is null)
                {
                    parsed = null;
                    return false;
                }
                else
                {
                    parsed = parsedJson;
                    return true;
                }
            }
            catch (JsonException ex)
            {
                Log.Error("Error when parsing app settings json file", ex);
                parsed = null;
                return false;
            }
        }

        // The function parses 2 json string texts, merges them and returns the result as new json texts.
        // In case when we need to overwrite the existing config entry, the overwriteKeys parameter
        // shall contain the target json path, for example to overwrite {"myRootLevelJsonEntry": { "myMergeIgnoredEntry: {"myInnerValue": "Hello" }}}
        // the overwriteKeys param should be { "myRootLevelJsonEntry:myMergeIgnoredEntry:myInnerValue" }
        public string MergeJson(string jsonOriginal, string jsonUpdates, HashSet<string> overwriteKeys, JsonSerializerOptions options = null)
        {
            // If either text fails to parse, or the merge throws, jsonOriginal is returned
            // unchanged. A null options value means compact output through
            // JsonSerializerOptions.Default.
            if (!TryParseJsonConfig(jsonOriginal, out var originalJsonParsed)
                || !TryParseJsonConfig(jsonUpdates, out var parsedJsonUpdates))
            {
                Log.Error($"Could not merge 2 json texts. Returning original");
                return jsonOriginal;
            }

            try
            {
                var result = MergeJson(originalJsonParsed, parsedJsonUpdates, overwriteKeys, "");
                return result.ToJsonString(options ?? JsonSerializerOptions.Default);
            }
            catch (Exception ex)
            {
                Log.Error("Could not merge 2 json texts. Returning original", ex);
                return jsonOriginal;
            }
        }

        /// <summary>
        /// Only the first non-blank character is checked and nothing is parsed, so "{oops" returns
        /// true.
        /// </summary>
        public static bool IsJson(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            return value.StartsWith("{") || value.StartsWith("[");
        }

        /// <summary>
        /// The original is changed in place and returned. For original {"A":{"B":1,"C":2}}, new
        /// {"A":{"B":5,"D":3},"E":4} and overwriteKeys {"A:B"}, the result is
        /// {"A":{"B":5,"C":2,"D":3},"E":4}. Without "A:B", B stays 1. Keys that only the original
        /// has are kept.
        /// </summary>
        public static JsonObject MergeJson(JsonObject original, JsonObject newConfig, HashSet<string> overwriteKeys, string currentPath = "")
        {
            foreach (var pair in newConfig)
            {
                var key = pair.Key;
                var fullKey = string.IsNullOrEmpty(currentPath) ? key : currentPath + ":" + key;

                var newValue = pair.Value;
                if (!original.TryGetPropertyValue(key, out var originalValue))
                {
                    // The clone is needed because a node can have only one parent. newValue still
                    // belongs to newConfig, so adding it directly would throw.
                    original[key] = newValue?.DeepClone();
                    continue;
                }

                // Two objects are merged key by key even when their path is listed, so an
                // overwrite key naming an object never replaces that object whole.
                if (originalValue is JsonObject originalObj &&
                    newValue is JsonObject newObj)
                {
                    MergeJson(originalObj, newObj, overwriteKeys, fullKey);
                    continue;
                }

                // A differing scalar, array or type mismatch keeps the original value unless its
                // full path is listed.
                if (overwriteKeys.Contains(fullKey))
                {
                    original[key] = newValue?.DeepClone();
                }
            }

            return original;
        }

        /// <summary>
        /// configKey is looked up with GetPropertyValue under the root, or under the document when
        /// configRoot is blank, not through the path lookup the readers use. Any failure is logged
        /// and swallowed, and the file is rewritten only after a successful removal.
        /// </summary>
        public void DeleteJsonConfigValue(string appConfigPath, string configKey, string configRoot = AppSettingsConfigRoot)
        {
            try
            {
                var settings = GetConfigObject(appConfigPath);
                var configItem = string.IsNullOrWhiteSpace(configRoot)
                    ? settings.GetPropertyValue(configKey)
                    : settings.GetPropertyValue(configRoot)?.GetPropertyValue(configKey);

                if (configItem is null)
                {
                    Log.Debug($"Config item {configKey} not found in app config, no need to delete it");
                    return;
                }

                Log.Debug($"Removing item {configKey} from app config");

                configItem.Remove();

                string updatedJsonText = settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(appConfigPath, updatedJsonText);
            }
            catch (Exception e)
            {
                Log.Error($"Exception when deleting JSON config item {configKey}", e);
            }
        }

        /// <summary>
        /// Read and parse failures are logged and then rethrown unchanged. The parse uses the same
        /// case-insensitive options as ExtractSettingJsonNode.
        /// </summary>
        private JsonNode GetConfigObject(string appConfigPath)
        {
            string json;
            try
            {
                json = File.ReadAllText(appConfigPath);
            }
            catch (Exception ex)
            {
                Log.Error($"can not open exe config by the path: {appConfigPath}", ex);
                throw;
            }

            try
            {
                return JsonNode.Parse(json, new JsonNodeOptions { PropertyNameCaseInsensitive = true }, jsonDocumentOptions);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to parse app settings config at path: {appConfigPath}", e);
                throw;
            }
        }
    }
}

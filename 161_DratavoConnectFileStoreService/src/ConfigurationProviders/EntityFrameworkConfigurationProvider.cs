/*
 * Loads application settings from the database into the configuration system. The source gives the
 * provider a callback that configures a FileStoreDbContext. Load then inserts any default settings
 * missing from the database and reads every ApplicationConfig row under an "AppSettings:" prefix.
 * It expands values shaped like JSON into colon-separated keys and adds the data encryption key
 * from a separate table. Each load opens its own short-lived context, so the database must be
 * reachable whenever configuration is built, and Load writes to it whenever defaults are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.DataAccess.Models;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.ConfigurationProviders;

internal class EntityFrameworkConfigurationProvider : ConfigurationProvider
{
    /// <summary>
    /// The callback is stored, not run here. Each Load applies it to a fresh options builder, so
    /// the provider can be loaded more than once.
    /// </summary>
    public EntityFrameworkConfigurationProvider(Action<DbContextOptionsBuilder> optionsAction)
    {
        OptionsAction = optionsAction;
    }

    private Action<DbContextOptionsBuilder> OptionsAction { get; }

    public override void Load()
    {
        var builder = new DbContextOptionsBuilder<FileStoreDbContext>();
        OptionsAction(builder);

        using (var dbContext = new FileStoreDbContext(builder.Options))
        {
            if (dbContext?.ApplicationConfigs == null)
            {
                throw new Exception("Null DB context");
            }

            // Seeding runs before the read below, so defaults inserted now are part of this same
            // load.
            SaveDefaultConfigValuesToDb(dbContext);

            // ToDictionary throws if two rows share exactly the same key. The prefix turns a row
            // keyed X into the configuration path AppSettings:X.
            var data = dbContext.ApplicationConfigs.ToDictionary(
                x => $"AppSettings:{x.Key}",
                x => x.Value
            );

            // This dictionary is case-insensitive, so keys that differ only in case collapse into
            // one, and the later entry wins through the indexer.
            var flattenedData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in data)
            {
                // A value that starts with a brace or bracket but is not valid JSON makes Parse
                // throw, which aborts the whole load.
                if (IsJson(entry.Value))
                {
                    using var doc = JsonDocument.Parse(entry.Value);
                    FlattenJsonElement(entry.Key, doc.RootElement, flattenedData);
                }
                else
                {
                    flattenedData[entry.Key] = entry.Value;
                }
            }

            // First throws when no FS_DEK row exists. Add on the next line throws if a settings
            // row has already produced the AppSettings:DekSecured key, compared
            // case-insensitively.
            var encodedDek = GetDataEncryptionKey(dbContext);
            flattenedData.Add($"AppSettings:{nameof(FileStoreOptions.DekSecured)}", encodedDek);
            // This replaces the provider's whole data set; it does not merge with an earlier load.
            Data = flattenedData;
        }
    }

    /// <summary>
    /// Contains compares keys ordinally and with case, so a stored key that differs from a default
    /// only in case counts as missing and is inserted.
    /// </summary>
    private static void SaveDefaultConfigValuesToDb(FileStoreDbContext dbContext)
    {
        var existingKeys = dbContext.ApplicationConfigs.Select(x => x.Key).ToList();

        var missingDefaultConfigs = FileStoreOptionsDefault.Configs
                                                           .Where(x => !existingKeys.Contains(x.Key));

        // Returning early skips SaveChanges when nothing needs inserting.
        if (!missingDefaultConfigs.Any())
        {
            return;
        }

        var configEntities = missingDefaultConfigs.Select(
            x => new ApplicationConfig { Key = x.Key, Value = x.Value }
        );

        dbContext.ApplicationConfigs.AddRange(configEntities);
        dbContext.SaveChanges();
    }

    private static string GetDataEncryptionKey(FileStoreDbContext dbContext)
    {
        return dbContext.DataEncryptionKeys.First(x => x.Name == "FS_DEK").Value;
    }

    /// <summary>
    /// Only the first non-blank character is checked. Anything starting with "{" or "[" counts as
    /// JSON, so "[x" is parsed, while " 42" or "true" stay plain strings.
    /// </summary>
    private static bool IsJson(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        value = value.Trim();
        return value.StartsWith("{") || value.StartsWith("[");
    }

    /// <summary>
    /// Walks the element recursively, appending property names or zero-based array indexes to the
    /// path. For AppSettings:L holding {"A":1,"B":["x","y"]} it writes AppSettings:L:A=1,
    /// AppSettings:L:B:0=x and AppSettings:L:B:1=y. An empty object or array adds no key at all.
    /// </summary>
    private static void FlattenJsonElement(string parentPath, JsonElement element, Dictionary<string, string> data)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    FlattenJsonElement($"{parentPath}:{property.Name}", property.Value, data);
                }
                break;

            case JsonValueKind.Array:
                int index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    FlattenJsonElement($"{parentPath}:{index}", item, data);
                    index++;
                }
                break;

            // Leaves end the recursion. ToString on a string element yields its text without the
            // quotes.
            default:
                data[parentPath] = element.ToString();
                break;
        }
    }

}

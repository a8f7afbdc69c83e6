using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.ConfigurationProviders;

/// <summary>
/// Loads the ApplicationConfigs table as AppSettings:{Key} entries; values holding a JSON object or
/// array are flattened into nested keys.
/// </summary>
internal class EntityFrameworkConfigurationProvider : ConfigurationProvider
{
    private readonly Action<DbContextOptionsBuilder> _optionsAction;

    public EntityFrameworkConfigurationProvider(Action<DbContextOptionsBuilder> optionsAction)
    {
        _optionsAction = optionsAction;
    }

    public override void Load()
    {
        var builder = new DbContextOptionsBuilder<ApplicationDbContext>();
        _optionsAction(builder);

        using var dbContext = new ApplicationDbContext(builder.Options, true);
        // Keys are matched case-insensitively, as configuration keys are. A later row whose key
        // differs only in case replaces an earlier one.
        var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (var config in dbContext.ApplicationConfigs.AsNoTracking().ToList())
        {
            var key = $"AppSettings:{config.Key}";
            // Only values starting with "{" or "[" after trimming are parsed. Malformed JSON makes
            // JsonDocument.Parse throw, which fails the whole load.
            if (IsJson(config.Value))
            {
                using var doc = JsonDocument.Parse(config.Value);
                FlattenJsonElement(key, doc.RootElement, data);
            }
            else
            {
                data[key] = config.Value;
            }
        }

        // The whole Data dictionary is replaced, so settings from an earlier load do not survive a
        // reload.
        Data = data;
    }

    private static bool IsJson(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        value = value.Trim();
        return value.StartsWith("{") || value.StartsWith("[");
    }

    private static void FlattenJsonElement(string parentPath, JsonElement element, Dictionary<string, string?> data)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    // Object properties become nested keys. For example, {"a":{"b":1}} stored
                    // under X gives AppSettings:X:a:b = 1.
                    FlattenJsonElement($"{parentPath}:{property.Name}", property.Value, data);
                }
                break;

            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    // Array items are keyed by position from 0. For example, ["p","q"] under X
                    // gives AppSettings:X:0 and AppSettings:X:1.
                    FlattenJsonElement($"{parentPath}:{index}", item, data);
                    index++;
                }
                break;

            default:
                // String elements are stored without their quotes, and numbers as their raw JSON
                // text.
                data[parentPath] = element.ToString();
                break;
        }
    }
}

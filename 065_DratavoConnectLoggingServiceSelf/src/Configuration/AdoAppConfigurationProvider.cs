/*
 * Loads application settings from the Settings table of a SQL Server database into the
 * configuration system, each key prefixed with "AppSettings:". Load checks the connection string,
 * reads every row with a non-empty name through GetAllSettingsFromDb, and expands values that look
 * like JSON into colon-separated keys through FlattenJsonElement. Other values are stored
 * unchanged. The result replaces the provider's Data with a case-insensitive dictionary.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace Dratavo.Connect.LoggingService.SelfHost.Configuration
{
    internal class AdoAppConfigurationProvider : ConfigurationProvider
    {
        private string _connectionString;

        public AdoAppConfigurationProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override void Load()
        {
            if (string.IsNullOrWhiteSpace(_connectionString))
            {
                throw new Exception("Can't retrieve application configs from DB. Invalid connection string!");
            }
            // ToDictionary throws on a repeated name, which fails the whole load; names differing
            // only in case pass here, and the later one wins in the case-insensitive dictionary.
            var settingsDict = GetAllSettingsFromDb().ToDictionary(x => "AppSettings:" + x.Key, x => x.Value);

            var flattened = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var kv in settingsDict)
            {
                // IsJson only checks the first character, so a value that starts with a brace but
                // is not valid JSON makes JsonDocument.Parse throw and aborts Load.
                if (IsJson(kv.Value))
                {
                    // Flatten the JSON into "Key:Subkey" paths
                    using var doc = JsonDocument.Parse(kv.Value);
                    FlattenJsonElement(kv.Key, doc.RootElement, flattened);
                }
                else
                {
                    flattened[kv.Key] = kv.Value;
                }
            }

            // Assign flattened dictionary to the provider data
            Data = flattened;
        }

        private List<KeyValuePair<string, string>> GetAllSettingsFromDb()
        {
            var settings = new List<KeyValuePair<string, string>>();

            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("SELECT [Name], [Json] FROM [Settings]", conn);
            cmd.CommandType = CommandType.Text;
            conn.Open();
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                string name = reader.GetString(reader.GetOrdinal("Name"));
                // GetString throws on a NULL column, so one NULL Name or Json stops the load.
                string jsonValue = reader.GetString(reader.GetOrdinal("Json"));

                if (!string.IsNullOrEmpty(name))
                    settings.Add(new KeyValuePair<string, string>(name, jsonValue));
            }
            return settings;
        }

        private static bool IsJson(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            value = value.Trim();
            // A bare JSON string or number does not match either check and is stored as plain
            // text.
            return value.StartsWith("{") || value.StartsWith("[");
        }

        private static void FlattenJsonElement(string parentPath, JsonElement element, Dictionary<string, string> data)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var prop in element.EnumerateObject())
                    {
                        // For example, {"Level":{"Default":"Info"}} in a row named Logging gives
                        // AppSettings:Logging:Level:Default = Info.
                        FlattenJsonElement($"{parentPath}:{prop.Name}", prop.Value, data);
                    }
                    break;

                case JsonValueKind.Array:
                    int index = 0;
                    foreach (var item in element.EnumerateArray())
                    {
                        // Array items are keyed by position, so ["File","Console"] becomes ...:0 =
                        // File and ...:1 = Console.
                        FlattenJsonElement($"{parentPath}:{index}", item, data);
                        index++;
                    }
                    break;

                default:
                    // Strings are stored without their JSON quotes.
                    data[parentPath] = element.ToString();
                    break;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Model;
using Dratavo.TelnoNex.Settings;

namespace Dratavo.SensitiveDataProtection.Tests;

/// <summary>Key store in memory, in place of the SQL Server table behind the Ado provider.</summary>
internal sealed class InMemoryDataKeyProvider : IDataKeyProvider
{
    public List<DataKey> Keys { get; } = new();

    public IEnumerable<DataKey> GetAll() => Keys.ToArray();

    public DataKey Add(DataKey key)
    {
        var stored = new DataKey { Id = Keys.Count + 1, DataKeyAlgorithm = key.DataKeyAlgorithm, KeyData = key.KeyData, CreationTime = DateTime.UtcNow };
        Keys.Add(stored);
        return stored;
    }
}

/// <summary>Settings held in a dictionary, in place of the product's settings store.</summary>
internal sealed class DictionarySettingsService : ISettingsService
{
    private readonly Dictionary<string, object> _values = new();

    public DictionarySettingsService Set(string name, object value)
    {
        _values[name] = value;
        return this;
    }

    public T GetSetting<T>(string section, string name, CachingOptions cachingOptions, ObfuscationOption obfuscationOption, T defaultValue)
        => _values.TryGetValue(name, out var value) ? (T)value : defaultValue;
}

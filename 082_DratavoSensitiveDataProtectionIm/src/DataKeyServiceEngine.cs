/*
 * Hands out data keys from a process-wide cache that every instance shares. GetKey() picks the
 * newest unexpired key of the configured algorithm. On a miss it reloads all keys from the
 * provider, and as a last resort it creates a key, persists it and caches it. GetKey(id) looks a
 * key up by id and reloads once on a miss, so keys older than the expiry can still be found to
 * decrypt older data.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.Collections.Concurrent;
using System.Linq;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Model;

internal sealed class DataKeyServiceEngine : IDataKeyService
{
    /// <summary>
    /// GetKey() stops choosing keys older than this, but GetKey(id) still returns them.
    /// </summary>
    private static readonly TimeSpan DataKeyExpirationTime = TimeSpan.FromDays(30);

    /// <summary>
    /// The field is static, so the cache outlives each transient engine instance; entries are keyed
    /// by the Id the store assigned.
    /// </summary>
    private static ConcurrentDictionary<int, DataKey> _dataKeys = new();

    private readonly IDataKeyProvider _provider;
    private readonly ISensitiveDataProtectionSettingsProvider _settingsProvider;
    private readonly IDataKeyFactory _aesFactory;
    private readonly IDataKeyFactory _triDesFactory;

    public DataKeyServiceEngine(IDataKeyProvider provider, ISensitiveDataProtectionSettingsProvider settingsProvider)
        : this(provider, settingsProvider, new DataKeyFactoryAes256(), new DataKeyFactoryTripleDes192())
    {
    }

    internal DataKeyServiceEngine(
        IDataKeyProvider provider,
        ISensitiveDataProtectionSettingsProvider settingsProvider,
        IDataKeyFactory aesFactory,
        IDataKeyFactory triDesFactory)
    {
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
        _aesFactory = aesFactory ?? throw new ArgumentNullException(nameof(aesFactory));
        _triDesFactory = triDesFactory ?? throw new ArgumentNullException(nameof(triDesFactory));
    }

    public DataKey GetKey()
    {
        var algorithm = _settingsProvider.GetSettings().DataProtectionAlgorithm;
        var result = GetDataKeyFromCache(algorithm);
        if (result is not null)
        {
            return result;
        }

        UpdateDataKeyCache();

        result = GetDataKeyFromCache(algorithm);
        if (result is null)
        {
            result = CreateDataKey(algorithm);
            // The key is cached under the id the provider assigned when it was inserted.
            _dataKeys[result.Id] = result;
        }

        return result;
    }

    public DataKey GetKey(int id)
    {
        // Zero and negative ids are rejected before any lookup.
        if (id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(id));
        }

        if (_dataKeys.TryGetValue(id, out var dataKey))
        {
            return dataKey;
        }

        UpdateDataKeyCache();

        // If the id is still absent after the reload, TryGetValue leaves dataKey null and null is
        // returned.
        _dataKeys.TryGetValue(id, out dataKey);
        return dataKey;
    }

    private static DataKey? GetDataKeyFromCache(DataKeyAlgorithm allowedEncryption)
    {
        // Example: given keys created 40 and 10 days ago, the 40-day key fails the 30-day test and
        // the 10-day key is returned. Among several valid keys, the latest CreationTime wins.
        return _dataKeys.Values
            .Where(x => x.DataKeyAlgorithm == allowedEncryption && (DateTime.UtcNow - x.CreationTime) < DataKeyExpirationTime)
            .OrderByDescending(x => x.CreationTime)
            .FirstOrDefault();
    }

    private void UpdateDataKeyCache()
    {
        // Entries are overwritten by id, so a reload adds new keys and refreshes existing ones
        // without removing any.
        foreach (var dataKey in _provider.GetAll())
        {
            _dataKeys[dataKey.Id] = dataKey;
        }
    }

    private DataKey CreateDataKey(DataKeyAlgorithm algorithm)
    {
        // The new key is persisted first so that it carries a store-assigned id. Unknown or
        // unlisted algorithms throw.
        return algorithm switch
        {
            DataKeyAlgorithm.Aes256 => _provider.Add(_aesFactory.Create())!,
            DataKeyAlgorithm.TripleDes192 => _provider.Add(_triDesFactory.Create())!,
            _ => throw new ArgumentOutOfRangeException("Encryption algorithm is not recognizable.")
        };
    }
}

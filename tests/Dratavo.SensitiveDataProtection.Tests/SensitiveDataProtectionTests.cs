using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Dratavo.SensitiveDataProtection.Implementation;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Model;
using Xunit;

namespace Dratavo.SensitiveDataProtection.Tests;

public class SensitiveDataProtectionTests
{
    private static readonly byte[] Secret = Encoding.UTF8.GetBytes("server=db;password=S3cr3t!");

    private readonly ISensitiveDataEncryptionService _encryption = new SensitiveDataEncryptionServiceEngine();

    // The engine caches keys in one process-wide dictionary; each test starts as a fresh program would.
    public SensitiveDataProtectionTests() => ((IDictionary)typeof(DataKeyServiceEngine).GetField("_dataKeys", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();

    /// <summary>
    /// A null algorithmSetting leaves the setting unset, so the engine's default applies.
    /// </summary>
    private static IDataKeyService KeyService(InMemoryDataKeyProvider store, string algorithmSetting = null)
    {
        var settings = new DictionarySettingsService();
        if (algorithmSetting != null)
        {
            settings.Set(nameof(SensitiveDataProtectionSettings.DataProtectionAlgorithm), algorithmSetting);
        }

        return new DataKeyServiceEngine(store, new SensitiveDataProtectionSettingsProvider(settings));
    }

    [Fact]
    public void ProtectedValueIsUnprotectedWithTheKeyFoundByItsId()
    {
        var keys = KeyService(new InMemoryDataKeyProvider());

        var key = keys.GetKey();
        var encrypted = _encryption.Encrypt(Secret, key);

        // The ciphertext must not contain the plain bytes anywhere.
        Assert.False(encrypted.AsSpan().IndexOf(Secret) >= 0);
        // Two encryptions of one value under one key differ, so every output carries fresh random
        // data.
        Assert.NotEqual(encrypted, _encryption.Encrypt(Secret, key));
        // The key is looked up by its id, as a reader of stored data would do.
        Assert.Equal(Secret, _encryption.Decrypt(encrypted, keys.GetKey(key.Id)));
    }

    /// <summary>
    /// Key length is the algorithm's bit size over 8: 192/8 = 24 and 256/8 = 32. An unknown setting
    /// falls back to Aes256.
    /// </summary>
    [Theory]
    [InlineData("TripleDes192", DataKeyAlgorithm.TripleDes192, 24)]
    [InlineData("Aes256", DataKeyAlgorithm.Aes256, 32)]
    [InlineData("NoSuchAlgorithm", DataKeyAlgorithm.Aes256, 32)]
    public void AlgorithmSettingChoosesTheDataKey(string setting, DataKeyAlgorithm expected, int keyLength)
    {
        var key = KeyService(new InMemoryDataKeyProvider(), setting).GetKey();

        Assert.Equal(expected, key.DataKeyAlgorithm);
        Assert.Equal(keyLength, key.KeyData.Length);
        Assert.Equal(Secret, _encryption.Decrypt(_encryption.Encrypt(Secret, key), key));
    }

    [Fact]
    public void KeyOlderThanThirtyDaysIsNotUsedForNewDataButStillDecrypts()
    {
        var store = new InMemoryDataKeyProvider();
        // The key was created 31 days ago, one day past the thirty-day limit.
        var old = new DataKey { Id = 1, DataKeyAlgorithm = DataKeyAlgorithm.Aes256, KeyData = RandomNumberGenerator.GetBytes(32), CreationTime = DateTime.UtcNow.AddDays(-31) };
        store.Keys.Add(old);
        var keys = KeyService(store);
        var oldData = _encryption.Encrypt(Secret, old);

        // The old key is never handed out for new data, so GetKey returns a different key.
        Assert.NotEqual(old.Id, keys.GetKey().Id);
        Assert.Equal(Secret, _encryption.Decrypt(oldData, keys.GetKey(old.Id)));
        // An unknown id yields null, but id 0 is refused with an exception.
        Assert.Null(keys.GetKey(int.MaxValue));
        Assert.Throws<ArgumentOutOfRangeException>(() => keys.GetKey(0));
    }

    [Fact]
    public void WrongKeyOrTamperedDataIsRefused()
    {
        var aes = new DataKeyFactoryAes256().Create();
        var encrypted = _encryption.Encrypt(Secret, aes);

        // A key of the other algorithm: the stored IV length does not match.
        Assert.Throws<InvalidDataException>(() => _encryption.Decrypt(encrypted, new DataKeyFactoryTripleDes192().Create()));
        // A key whose length does not fit its algorithm.
        Assert.Throws<ArgumentException>(() => _encryption.Decrypt(encrypted, new DataKey { DataKeyAlgorithm = DataKeyAlgorithm.Aes256, KeyData = new byte[16] }));
        // Valid key bytes do not help a key that has no algorithm set; Encrypt refuses it.
        Assert.Throws<ArgumentException>(() => _encryption.Encrypt(Secret, new DataKey { KeyData = aes.KeyData }));

        // Tampered header bytes: version, then cipher mode.
        foreach (var index in new[] { 0, 2 })
        {
            // Each pass copies the ciphertext, so only one byte differs from the original.
            var tampered = encrypted.ToArray();
            // XOR with the nonzero 0x7F always changes the byte, whatever its value.
            tampered[index] ^= 0x7F;
            Assert.Throws<InvalidDataException>(() => _encryption.Decrypt(tampered, aes));
        }
    }

    [Fact]
    public void AnotherKeyOfTheSameAlgorithmNeverYieldsThePlainValue()
    {
        var encrypted = _encryption.Encrypt(Secret, new DataKeyFactoryAes256().Create());

        // A wrong key may throw CryptographicException or return other bytes. Either outcome
        // passes; only the plain value must never come back.
        try
        {
            Assert.NotEqual(Secret, _encryption.Decrypt(encrypted, new DataKeyFactoryAes256().Create()));
        }
        catch (CryptographicException)
        {
            // Usually the padding check fails first.
        }
    }

    [Fact]
    public void RandomPasswordIs32CharactersFromTheAllowedSet()
    {
        IRandomPasswordGeneratorService generator = new RandomPasswordGeneratorService();

        var password = generator.GenerateRandomPassword();

        Assert.Equal(32, password.Length);
        // The allowed set is ASCII letters, digits and exactly the punctuation listed here.
        Assert.All(password, c => Assert.True(char.IsAsciiLetterOrDigit(c) || "!#$%&'()*+,-.:;?@[]^_`{|}~".Contains(c)));
        Assert.NotEqual(password, generator.GenerateRandomPassword());
    }
}

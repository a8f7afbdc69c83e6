namespace Dratavo.TelnoNex.Settings;

// Declared nowhere else in the product; written from its one caller, SensitiveDataProtectionSettingsProvider.

/// <summary>
/// Reads named product settings; the host registers the implementation.
/// </summary>
public interface ISettingsService
{
    /// <summary>
    /// Gets the setting <paramref name="name"/> (in <paramref name="section"/>, null for the global ones),
    /// or <paramref name="defaultValue"/> when it is not set.
    /// </summary>
    T GetSetting<T>(string section, string name, CachingOptions cachingOptions, ObfuscationOption obfuscationOption, T defaultValue);
}

public enum CachingOptions
{
    UseCachedValues,
}

public enum ObfuscationOption
{
    None,
}

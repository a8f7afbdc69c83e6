/*
 * Reads the configured data protection algorithm by name from the settings service. If the setting
 * is absent or unreadable, Aes256 is used.
 */
namespace Dratavo.SensitiveDataProtection.Implementation.Providers;

using System;
using Dratavo.TelnoNex.Settings;
using Dratavo.SensitiveDataProtection.Model;

internal class SensitiveDataProtectionSettingsProvider : ISensitiveDataProtectionSettingsProvider
{
    private readonly ISettingsService _settingsService;

    public SensitiveDataProtectionSettingsProvider(ISettingsService settingsService)
    {
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
    }

    public SensitiveDataProtectionSettings GetSettings()
    {
        // The setting is read as text, with Aes256's name as the default value, and cached values
        // are allowed.
        var dataProtectionAlgorithmText = _settingsService.GetSetting<string>(null, nameof(SensitiveDataProtectionSettings.DataProtectionAlgorithm), CachingOptions.UseCachedValues, ObfuscationOption.None, DataKeyAlgorithm.Aes256.ToString());
        // Text that is not a DataKeyAlgorithm name falls back to Aes256 instead of throwing.
        if (!Enum.TryParse<DataKeyAlgorithm>(dataProtectionAlgorithmText, out var algorithm))
        {
            return new SensitiveDataProtectionSettings(DataKeyAlgorithm.Aes256);
        }

        return new SensitiveDataProtectionSettings(algorithm);
    }
}

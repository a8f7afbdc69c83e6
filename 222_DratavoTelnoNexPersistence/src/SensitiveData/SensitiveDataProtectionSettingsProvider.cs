using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.SensitiveDataProtection;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Model;

namespace Dratavo.TelnoNex.Persistence.SensitiveData
{
    internal sealed class SensitiveDataProtectionSettingsProvider : ISensitiveDataProtectionSettingsProvider
    {
        private readonly IEntityCollection<Setting> _settings;

#nullable enable

        public SensitiveDataProtectionSettingsProvider(IEntityCollection<Setting> settings)
        {
            _settings = settings;
        }
#nullable restore

        public SensitiveDataProtectionSettings GetSettings()
        {
            // A missing setting yields null. The settings model now names the algorithm instead of a
            // FIPS flag: read it from the same setting 082's provider reads, AES-256 when unset.
            var algorithmName = _settings.SingleOrDefault(nameof(SensitiveDataProtectionSettings.DataProtectionAlgorithm))?.Value;
            return new SensitiveDataProtectionSettings(
                System.Enum.TryParse<DataKeyAlgorithm>(algorithmName, out var algorithm) ? algorithm : DataKeyAlgorithm.Aes256);
        }
    }
}

using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.SensitiveDataProtection;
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
            // A missing setting yields null.
            var isFipsEnabled = _settings.SingleOrDefault("FipsEnabled")?.Value;
            return new SensitiveDataProtectionSettings
            {
                IsFipsEnabled = isFipsEnabled != null && isFipsEnabled == "1"
            };
        }
    }
}

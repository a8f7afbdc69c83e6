/*
 * Supplies the current protection settings; the key engine reads them on every GetKey() call.
 */
namespace Dratavo.SensitiveDataProtection.Implementation.Providers;

using global::Dratavo.SensitiveDataProtection.Model;

internal interface ISensitiveDataProtectionSettingsProvider
{
    SensitiveDataProtectionSettings GetSettings();
}

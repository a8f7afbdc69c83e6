/*
 * Holds the Epson settings bound from AppSettings' "Epson" key, using camel-case key names. A
 * missing "enabled" key leaves Enabled false, and missing string keys leave null.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.GenericThermal.Config;

public class EpsonConfig
{
    [ConfigurationKeyName("enabled")]
    public bool Enabled { get; set; }

    [ConfigurationKeyName("picSerialNumber")]
    public string PICSerialNumber { get; set; }

    [ConfigurationKeyName("tenantId")]
    public string TenantId { get; set; }

    [ConfigurationKeyName("registrationUrl")]
    public string RegistrationUrl { get; set; }
}

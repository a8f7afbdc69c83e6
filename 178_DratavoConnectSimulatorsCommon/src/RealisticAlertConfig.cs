/*
 * Binding target for alert simulation settings, with each property mapped from its camel-case
 * configuration key.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Common;
public class RealisticAlertConfig
{
    [ConfigurationKeyName("randomDevicePercentage")]
    public int RandomDevicePercentage { get; set; }

    [ConfigurationKeyName("realisticAlertMode")]
    public bool RealisticAlertMode { get; set; }
}

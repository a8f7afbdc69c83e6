/*
 * Holds the alert-simulation settings, bound from configuration by the camelCase keys named in the
 * attributes.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.IoT.Simulators.Common;
public class RealisticAlertConfig
{
    [ConfigurationKeyName("randomDevicePercentage")]
    public int RandomDevicePercentage { get; set; }

    [ConfigurationKeyName("realisticAlertMode")]
    public bool RealisticAlertMode { get; set; }
}

/*
 * Binds the configured printer count from the numberOfMqttPrinters configuration key.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Mqtt.Printers;

public class MqttPrinterConfig {
    [ConfigurationKeyName( @"numberOfMqttPrinters" )]
    public int NumberOfMqttPrinters { get; set; }
}

using MQTTnet.Protocol;
using System;

namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Mqtt Configuration
/// </summary>
public class MQTTConfiguration
{
    /// <summary>
    /// MQTT broker address
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// MQTT broker port
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Tenant Id
    /// </summary>
    public string TenantId { get; set; }

    /// <summary>
    /// The Mqtt client certificate path on the local device. Example: /opt/dratavo/cm-mqtt-sim/cert/dratavo-client.pem
    /// </summary>
    public string CaCertificatePath { get; set; }

    /// <summary>
    /// The password used to encrypt the Mqtt CA certificate file. This can be left blank if the file does not require a password.
    /// </summary>
    public string CaCertPassword { get; set; }

    /// <summary>
    /// The Mqtt Client certificate path on the local device. Example: /opt/dratavo/cm-mqtt-sim/cert/localhost-client.pfx
    /// </summary>
    public string ClientCertificatePath { get; set; }

    /// <summary>
    /// The password used to encrypt the Mqtt Client certificate file. This can be left blank if the file does not require a password.
    /// </summary>
    public string ClientCertPassword { get; set; }

    /// <summary>
    /// Mqtt Client username
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Mqtt Client password
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Mqtt QoS level of quality of service to use.
    /// </summary>
    public MqttQualityOfServiceLevel Qos { get; set; }

    /// <summary>
    /// Publishing Delay for Stress Testing(ms)
    /// </summary>
    public int PublishDelay { get; set; }

    /// <summary>
    /// MQTT client keep alive interval
    /// </summary>
    public TimeSpan KeepAlive { get; set; }
}

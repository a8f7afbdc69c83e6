/*
 * Connection settings read by MQTTHandler: broker address and port, an optional tenant prefix for
 * topics, certificate paths and passwords for TLS, credentials, QoS, the delay before each
 * non-retained publish, and keep-alive.
 */
using MQTTnet.Protocol;

namespace Dratavo.IoT.Simulators.Common.MQTT;

public class MQTTConfiguration
{
    public string Address { get; set; }
    public int Port { get; set; }
    public string TenantId { get; set; }

    public string CaCertificatePath { get; set; }
    public string CaCertPassword { get; set; }
    public string ClientCertificatePath { get; set; }
    public string ClientCertPassword { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }

    public MqttQualityOfServiceLevel Qos { get; set; }
    public int PublishDelay { get; set;}
    public TimeSpan KeepAlive { get; set; }
}

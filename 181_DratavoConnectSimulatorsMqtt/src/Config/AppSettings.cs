/*
 * Holds the simulator's settings as bound through Microsoft.Extensions.Configuration. Each
 * ConfigurationKeyName attribute maps one configuration key to a property. Nested sections such as
 * the MQTT broker, network, printer, TCP and telemetry settings bind into their own objects. The
 * controller reads the bound instance through IOptions: it uses the HTTP server address for the
 * CSV export and returns the TCP section from its config endpoint.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Printers;
using Dratavo.Connect.Simulators.Mqtt.RFID;
using Dratavo.Connect.Simulators.Tcp;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.Mqtt.Config
{
    public class AppSettings
    {
        /// <summary>
        /// The binder matches the key text in each attribute, not the property name. Properties can
        /// be renamed freely, but each key string must stay exactly as the configuration sources
        /// spell it.
        /// </summary>
        [ConfigurationKeyName(name: "ServerAddress")]
        public string HttpServerAddress { get; set; }

        [ConfigurationKeyName(name: "Port")]
        public int HttpPort { get; set; }

        [ConfigurationKeyName(name: "certPasswordSecured")]
        public string HttpCertPasswordSecured { get; set; }

        [ConfigurationKeyName(name: "Cert")]
        public string HttpCert { get; set; }

        [ConfigurationKeyName(name: "EncryptionKeySecured")]
        public string HttpEncryptionKeySecured { get; set; }

        [ConfigurationKeyName(name: "parallelMultiplier")]
        public int ParallelMultiplier { get; set; }

        [ConfigurationKeyName(name: "mqttServer")]
        public MqttSettingsConfig MqttSettings { get; set; }

        [ConfigurationKeyName(name: "publishDelay")]
        public int PublishDelay { get; set; }

        [ConfigurationKeyName(name: "useExistingDeviceStateOnStart")]
        public bool UseExistingDeviceStateOnStart { get; set; }

        [ConfigurationKeyName(name: "storeDevices")]
        public bool StoreDevices { get; set; }

        /// <summary>
        /// The key text here and in the period key below is softwarErrorAlerts…. A source must use
        /// that exact spelling, otherwise this flag stays false and the period stays 0.
        /// </summary>
        [ConfigurationKeyName(name: "softwarErrorAlertsEnabled")]
        public bool SoftwareErrorAlertsEnabled { get; set; }

        [ConfigurationKeyName(name: "softwarErrorAlertsPeriod")]
        public int SoftwareErrorAlertsPeriod { get; set; }

        [ConfigurationKeyName(name: "rpcEventAlertsEnabled")]
        public bool RpcEventAlertsEnabled { get; set; }

        /// <summary>
        /// Range is enforced only where data-annotation validation runs on the bound object. Plain
        /// binding accepts a negative number unchanged.
        /// </summary>
        [ConfigurationKeyName(name: "rpcEventAlertsPeriodSec")]
        [Range(0, int.MaxValue, ErrorMessage = "rpcEventAlertsPeriodSec cannot be negative.")]
        public int RpcEventAlertsPeriodSec { get; set; }

        [ConfigurationKeyName(name: "realisticAlertConfig")]
        public RealisticAlertConfig RealisticAlertConfig { get; set; }
        [ConfigurationKeyName(name: "downloadFileOptions")]
        public DownloadFileOptions DownloadFileOptions { get; set; }

        [ConfigurationKeyName(name: "networkSettings")]
        public NetworkSettings NetworkSettings { get; set; }

        [ConfigurationKeyName(name: "mqttPrinters")]
        public MqttPrinterConfig MqttPrinterConfig { get; set; }

        [ConfigurationKeyName(name: "mqttRpcPrinters")]
        public MqttRpcConfig MqttRpcConfig { get; set; }

        [ConfigurationKeyName(name: "mqttRfdConfig")]
        public MqttRfdConfig MqttRfdConfig { get; set; }

        [ConfigurationKeyName(name: "tcpConfig")]
        public TcpConfig TcpConfig { get; set; }

        [ConfigurationKeyName(name: "TelemetrySettings")]
        public TelemetrySettings TelemetrySettings { get; set; }

        /// <summary>
        /// Unlike the other properties, this one has no key attribute, so any binding from
        /// configuration would use the property name itself. The certificate settings above arrive
        /// as strings.
        /// </summary>
        public X509Certificate2 ServerCertificateObject { get; set; }
    }
}

namespace Dratavo.IoT.Common;

/// <summary>
/// Config component names.
/// </summary>
public enum ComponentType
{
	/// <summary>
	/// Unknown.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// Management server.
	/// </summary>
	ManagementServer = 1,

	/// <summary>
	/// File store service.
	/// </summary>
	FileStoreService = 2,

	/// <summary>
	/// Logging service.
	/// </summary>
	LoggingService = 3,

	/// <summary>
	/// Webhook receiver.
	/// </summary>
	WebhookReceiver = 4,

	/// <summary>
	/// Rest protocol adapter.
	/// </summary>
	RestPA = 5,

	/// <summary>
	/// Rest protocol instance.
	/// </summary>
	RestProtocolInstance = 6,

	/// <summary>
	/// MQTT protocol adapter.
	/// </summary>
	MqttPA = 7,

	/// <summary>
	/// MQTT protocol instance.
	/// </summary>
	MqttServerInstance = 8,

	/// <summary>
	/// SQL database.
	/// </summary>
	SQL = 9,

	/// <summary>
	/// DRATAVO Identity.
	/// </summary>
	DratavoIdentity = 10,

	/// <summary>
	/// DRATAVO xSight.
	/// </summary>
	DratavoXSight = 11,

	/// <summary>
	/// MQTT-RPC protocol adapter.
	/// </summary>
	MqttRpcPA = 12,

	/// <summary>
	/// Proxy service.
	/// </summary>
	ProxyService = 13,

	/// <summary>
	/// GenericSAML
	/// </summary>
	GenericSAML = 14,

	/// <summary>
	/// Registry service.
	/// </summary>
	RegistryService = 15,

	/// <summary>
	/// ManagementServerSettings.
	/// </summary>
	ManagementServerSettings = 16,

	/// <summary>
	/// SnmpPA.
	/// </summary>
	SnmpPA = 17,

	/// <summary>
	/// OnvifPA.
	/// </summary>
	OnvifPA = 18,

	/// <summary>
	/// DRATAVO CloudLink Broker.
	/// </summary>
	CloudLinkBroker = 19,

	/// <summary>
	/// LDAP.
	/// </summary>
	Ldap = 20,
}

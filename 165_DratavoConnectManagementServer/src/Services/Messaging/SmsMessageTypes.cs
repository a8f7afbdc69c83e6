namespace Dratavo.Connect.ManagementServer.Services.Messaging;
/// <summary>
/// Defines the SMS message typeIds.
/// </summary>
public enum SmsMessageTypes : byte
{
	/// <summary>
	/// Messages with common info
	/// The messages which related to the following actions : NotifyDeviceLocation, NotifyDeviceStatus, NotifyDeviceProperties, NotifyDeviceBundles
	/// </summary>
	Common = 0,

	/// <summary>
	/// Messages with devices info. which have impact on the devices state and result into the device property changes
	/// </summary>
	DevicesRelated = 1
}

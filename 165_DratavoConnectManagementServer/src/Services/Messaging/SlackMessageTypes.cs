namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// This enum describes messages based on their types
/// </summary>
public enum SlackMessageTypes : byte
{
	/// <summary>
	/// The message is raw and no need to send email with a particular template
	/// </summary>
	RawMessage = 0,
	/// <summary>
	/// Messages with common info
	/// The messages which related to actions 
	/// </summary>
	Common = 1,

	/// <summary>
	/// Messages with devices info. which have impact on the devices state and result into the device property changes
	/// </summary>
	DevicesRelated = 2
}

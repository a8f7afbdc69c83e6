/*
 * Holds a device's type and version, plus the message, message definition and command state
 * machine currently in use for it.
 */
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc;

public class DeviceBasicInfo
{
	public DeviceBasicInfo(string deviceType)
	{
		DeviceType = deviceType;
	}

	public string DeviceType { get; set; }

	public string Version { get; set; }

	public InputNG Message { get; set; }

	public MqttRpcMessageDefinition MessageDefinition { get; set; }

	public MqttRpcCommandsStateMachine StateMachine { get; set; }

	/// <summary>
	/// Disposes any state machine, then clears it with the message and its definition; the device
	/// type and version are kept.
	/// </summary>
	public void ClearMessageAndStateContext()
	{
		StateMachine?.Dispose();

		StateMachine = null;
		Message = null;
		MessageDefinition = null;
	}
}

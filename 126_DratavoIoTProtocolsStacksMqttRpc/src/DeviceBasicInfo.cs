/*
 * Holds a device's type and version with its current parsed message and state machine, which
 * ClearMessageAndStateContext disposes and releases together.
 */
namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public class DeviceBasicInfo
    {
        public DeviceBasicInfo(string deviceType)
        {
            DeviceType = deviceType;
        }

        public string DeviceType { get; set; }

        public string Version { get; set; }

        public Dratavo.IoT.Protocols.Stacks.Base.ParserObjects.InputNG Message { get; set; }

        public MqttRpcCommandsStateMachine StateMachine { get; set; }

        public void ClearMessageAndStateContext()
        {
            // The null-conditional call makes clearing twice, or with no state machine set, a
            // no-op.
            StateMachine?.Dispose();
            StateMachine = null;
            Message = null;
        }
    }
}

using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.SemanticEngine.Models.DeviceConnectionStatus
{
    /// <summary>
    /// Both members may be null when the definition omits them.
    /// </summary>
    public interface IDeviceConnectionStatusMap
    {
        bool? BooleanValue { get; }

        ISimpleTypeEnumConstraint Enumeration { get; }
    }
}

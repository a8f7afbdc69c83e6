/*
 * Read-only contract for a device connection status mapping: a nullable boolean value and an
 * enumeration constraint.
 */
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.SemanticEngine.Models.DeviceConnectionStatus
{
    public interface IDeviceConnectionStatusMap
    {
        bool? BooleanValue { get; }

        ISimpleTypeEnumConstraint Enumeration { get; }
    }
}

/*
 * Builds a read-only device connection status model from a parser's DeviceConnectionStatus,
 * copying its nullable boolean and wrapping any enumeration in a SimpleTypeEnumConstraint; the
 * parameterless constructor is the one marked for Json.NET.
 */
using Dratavo.Connect.SemanticEngine.Models.Data;
using SemanticEngineParser = Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.DeviceConnectionStatus
{
    public class DeviceConnectionStatusMap : IDeviceConnectionStatusMap
    {
        [Newtonsoft.Json.JsonConstructor]
        public DeviceConnectionStatusMap()
        { }

        public DeviceConnectionStatusMap(SemanticEngineParser.DeviceConnectionStatus deviceConnectionStatus)
        {
            BooleanValue = deviceConnectionStatus.BooleanValue;
            // A null parser enumeration stays null here rather than becoming an empty constraint.
            Enumeration = deviceConnectionStatus.Enumeration != null ?
                new SimpleTypeEnumConstraint(deviceConnectionStatus.Enumeration) : null;
        }

        public bool? BooleanValue { get; }

        public ISimpleTypeEnumConstraint Enumeration { get; }
    }
}

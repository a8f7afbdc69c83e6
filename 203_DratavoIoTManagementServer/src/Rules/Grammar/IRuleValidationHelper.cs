/*
 * Declares the checks a rule validator can query, such as whether ids, properties, events and
 * action calls exist and what type a property has. The Try methods return success as a bool and
 * give their result through an out parameter.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Grammar
{
    public interface IRuleValidationHelper
    {
        bool TryGetDeviceType(int deviceId, out int deviceTypeId);

        bool TryGetPropertyType(int deviceTypeId, string property, out Type t);

        bool TryConvertStringValue<T>(string stringValue, out T value);

        bool IsValidDeviceTypeProperty(int deviceTypeId, string property);

        bool IsValidDevice(int id);

        bool IsValidDeviceType(int id);

        bool IsValidDeviceGroup(int id);

        /// <summary>
        /// Action inputs arrive as a read-only string-to-string map, checked together with the
        /// device type and action name.
        /// </summary>
        bool IsValidActionCall(int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs);

        bool IsValidEvent(int deviceTypeId, string @event);

        bool IsConnectProperty(string property);

        bool IsValidConnectProperty(string property);

        /// <summary>
        /// Unlike TryGetPropertyType, this lookup takes no device type id.
        /// </summary>
        bool TryGetConnectPropertyType(string property, out Type connectPropertyType);
    }
}

/*
 * Declares lookups of current property values as strings, for one device or across a group, a
 * type, or a group and type together.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Helpers
{
    public interface IRuleEvaluationHelper
    {
        string GetValue(int deviceId, string property);
        IEnumerable<string> GetValuesForGroup(int deviceGroupId, string property);
        IEnumerable<string> GetValuesForGroupAndType(int deviceGroupId, int deviceTypeId, string property);
        IEnumerable<string> GetValuesForType(int deviceTypeId, string property);
    }
}

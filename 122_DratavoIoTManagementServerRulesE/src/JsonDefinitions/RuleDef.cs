/*
 * A rule body written to JSON: conditions, actions, an each block over devices and, for data
 * collection rules, the device properties to collect.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class RuleDef
    {
        public List<ConditionDef> conditions;
        public List<ActionDef> actions;
        public EachDef eachBlock;
        public List<string>? collectedDeviceProperties;
    }
}

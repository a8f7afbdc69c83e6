/*
 * A device selection, given by ids and by device type mapped to group ids, together with the rule
 * in ruleToEach that the converter nests under it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class EachDef
    {
        public List<int> deviceIds;
        public Dictionary<int, List<int>> deviceTypeIdToGroupIds;
        public RuleDef ruleToEach;
    }
}

/*
 * Holds one rule action as written to JSON: its name, target device ids, device types mapped to
 * group ids, named inputs, a transition flag and an optional failure flow.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class ActionDef
    {
        public string actionName;
        public List<int> deviceIds;
        public Dictionary<int, List<int>> deviceTypeIdToGroupIds;
        public Dictionary<string, ActionInput> inputs;
        public bool useTransitionLogic;
        public ActionFlowDef? flow;
    }
}

/*
 * Combines an operation name and an optional base LogicDef with a device selection given by device
 * ids and a map from device type to group ids.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class ListLogicDef
    {
        public List<int> deviceIds;
        public Dictionary<int, List<int>> deviceTypeIdToGroupIds;
        public string operation;
        public LogicDef? baseLogicDef;
    }
}

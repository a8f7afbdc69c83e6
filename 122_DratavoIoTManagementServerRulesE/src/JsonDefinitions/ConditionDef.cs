/*
 * One node of the condition tree. Null fields are left out of the JSON, so each node carries only
 * what is set on it. In the converter, leaf nodes set one comparison field, while the top node
 * sets LogicDef, thenBlock and, for compliance rules, elseBlock.
 */
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class ConditionDef
    {
        public CompareDevicePropToConstantDef? CompareDevicePropToConstantDef;
        public CompareDevicePropToPropDef? CompareDevicePropToPropDef;
        public LogicDef? LogicDef;
        public ListLogicDef? ListLogicDef;

        public ValidTimeDef? ValidTimeDef;
        public RuleDef? thenBlock;
        public RuleDef? elseBlock;
    }
}

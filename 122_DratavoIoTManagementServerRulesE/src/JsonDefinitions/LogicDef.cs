/*
 * Joins the child conditions in parts under one operation, which the converter fills with the
 * view's ConditionRelation as text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class LogicDef
    {
        public string operation;
        public List<ConditionDef> parts;
    }
}

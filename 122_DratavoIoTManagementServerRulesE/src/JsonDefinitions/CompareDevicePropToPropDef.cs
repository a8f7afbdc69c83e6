/*
 * A condition that compares two properties of one device. The converter sets both property ids,
 * the comparison and the data type but not deviceId, which stays null and is omitted.
 */
using Dratavo.IoT.Common.Definitions.ConstTypes;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class CompareDevicePropToPropDef
    {
        public int? deviceId;
        public string property1Id;
        public string comparison;
        public string property2Id;
        public string dataType;
    }
}

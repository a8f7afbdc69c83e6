/*
 * A condition that compares one device property with a fixed value. The converter fills
 * comparison, propertyId, value and dataType but leaves deviceId null, so it is omitted from the
 * JSON.
 */
using Dratavo.IoT.Common.Definitions.ConstTypes;
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class CompareDevicePropToConstantDef
    {
        public int? deviceId;
        public string propertyId;
        public string comparison;
        public string value;
        public string dataType;
    }
}

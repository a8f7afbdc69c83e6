/*
 * Holds a time window as two text pairs: a weekday and a time of day for the start, and the same
 * for the end.
 */
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class ValidTimeDef
    {
        public string fromWeekday;
        public string fromTime;

        public string toWeekday;
        public string toTime;
    }
}

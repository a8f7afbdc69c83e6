/*
 * Holds the per-device outcome of testing group mappings and the lookup tables those tests read. A
 * GroupMappingResult starts timing when it is created, and the caller fills in its public fields
 * and counters. StopTimer freezes the elapsed time, and ToString turns the result into one log
 * line. GroupMappingsData only stores five read-only dictionaries, mostly keyed by device type id,
 * either all supplied together or all created empty.
 */
using Dratavo.IoT.Common.DataStructures;
using Dratavo.IoT.ManagementServer.Services.Macros;
using System.Diagnostics;

namespace Dratavo.IoT.ManagementServer.Services.GroupMappings
{
    internal class GroupMappingResult
    {
        public int DeviceId;
        public int? MoveDeviceToGroupId;
        public IMacroProbe? AutoNameMacro;
        public int MappingsTested;
        public int NumSkippedDueToNoIp;
        public int NumSkippedDueToNoFQDN;
        public int NumSkippedDueToNoProperty;
        /// <summary>
        /// Started in the constructor, so the reported time runs from creation until StopTimer; if
        /// StopTimer is never called, ToString reads a clock that is still running.
        /// </summary>
        private Stopwatch sw;

        public GroupMappingResult(int forDeviceId)
        {
            DeviceId = forDeviceId;
            sw = Stopwatch.StartNew();
        }

        public void StopTimer()
        {
            sw.Stop();
        }

        /// <summary>
        /// For example, DeviceId 7 with no target group, 3 mappings tested and 1 skipped for no IP
        /// gives "Mapping Result - DeviceId:7 No Action. Mappings Tested:3 #Skipped due to No IP:1
        /// took N ticks".
        /// </summary>
        public override string ToString()
        {
            var os = new System.Text.StringBuilder();
            os.Append($"Mapping Result - DeviceId:{DeviceId} ");

            if (!MoveDeviceToGroupId.HasValue)
            {
                os.Append("No Action. ");
            }
            else
            {
                os.Append($"Move to group:{MoveDeviceToGroupId} ");
                // The rename template is only reported when a move is set, so a macro on a result
                // with no target group never shows in the text.
                if (AutoNameMacro != null)
                {
                    os.Append($"Rename by template: {AutoNameMacro.StringWithMacros} ");
                }
            }

            os.Append($"Mappings Tested:{MappingsTested} ");

            if (NumSkippedDueToNoIp > 0)
            {
                os.Append($"#Skipped due to No IP:{NumSkippedDueToNoIp} ");
            }

            if (NumSkippedDueToNoFQDN > 0)
            {
                os.Append($"#Skipped due to No FQDN:{NumSkippedDueToNoFQDN} ");
            }

            if (NumSkippedDueToNoProperty > 0)
            {
                os.Append($"#Skipped due to No Property:{NumSkippedDueToNoProperty} ");
            }

            // ElapsedTicks counts Stopwatch ticks, whose length depends on Stopwatch.Frequency,
            // not 100-nanosecond TimeSpan ticks.
            os.Append($"took {sw.ElapsedTicks} ticks");

            return os.ToString();
        }
    }

    internal class GroupMappingsData
    {
        public IReadOnlyDictionary<int, IReadOnlyList<int>> GroupIdsUsedByMappings { get; private set; }

        public IReadOnlyDictionary<int, IReadOnlyList<GroupMappingInMemory>> DeviceTypeIdToMappings { get; private set; }
        public IReadOnlyDictionary<int, IReadOnlyOverlapRangeDictionary<int>> DeviceTypeIdToRangeDictionary { get; private set; }
        /// <summary>
        /// Per device type, a lookup from FQDN string to a list of ints, kept alongside the range
        /// dictionary for the same device type.
        /// </summary>
        public IReadOnlyDictionary<int, IReadOnlyDictionary<string, List<int>>> DevTypeIdToFqdnStringsDictionary { get; private set; }

        public IReadOnlyDictionary<int, IReadOnlyList<int>> DeviceTypeIdToNonIpv4MappingIndexes { get; private set; }

        public GroupMappingsData(IReadOnlyDictionary<int, IReadOnlyList<int>> groupIdsUsedByMappings,
                                 IReadOnlyDictionary<int, IReadOnlyList<GroupMappingInMemory>> deviceTypeIdToMappings,
                                 IReadOnlyDictionary<int, IReadOnlyOverlapRangeDictionary<int>> deviceTypeIdToRangeDictionary,
                                 IReadOnlyDictionary<int, IReadOnlyDictionary<string, List<int>>> devTypeIdToFqdnStringsDictionary,
                                 IReadOnlyDictionary<int, IReadOnlyList<int>> deviceTypeIdToNonIpv4MappingIndexes)
        {
            GroupIdsUsedByMappings = groupIdsUsedByMappings;
            DeviceTypeIdToMappings = deviceTypeIdToMappings;
            DeviceTypeIdToRangeDictionary = deviceTypeIdToRangeDictionary;
            DevTypeIdToFqdnStringsDictionary = devTypeIdToFqdnStringsDictionary;
            DeviceTypeIdToNonIpv4MappingIndexes = deviceTypeIdToNonIpv4MappingIndexes;
        }

        /// <summary>
        /// Builds an instance whose five dictionaries are all empty, so lookups on it find nothing
        /// rather than reaching null properties.
        /// </summary>
        public GroupMappingsData()
        {
            GroupIdsUsedByMappings = new Dictionary<int, IReadOnlyList<int>>();
            DeviceTypeIdToMappings = new Dictionary<int, IReadOnlyList<GroupMappingInMemory>>();
            DeviceTypeIdToRangeDictionary = new Dictionary<int, IReadOnlyOverlapRangeDictionary<int>>();
            DevTypeIdToFqdnStringsDictionary = new Dictionary<int, IReadOnlyDictionary<string, List<int>>>();
            DeviceTypeIdToNonIpv4MappingIndexes = new Dictionary<int, IReadOnlyList<int>>();
        }
    }
}

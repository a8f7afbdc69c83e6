/*
 * Bundles five read-only lookup tables, each keyed by an integer id, into one object with no logic
 * of its own. The properties can be assigned only in the constructor, which stores its arguments
 * as given. The parameterless constructor produces the same shape with every table present but
 * empty.
 */
using Dratavo.Connect.Common.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.WebEntities;

using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings;

internal class GroupMappingsData
{
    public IReadOnlyDictionary<int, IReadOnlyList<int>> GroupIdsUsedByMappings { get; private set; }

    public IReadOnlyDictionary<int, IReadOnlyList<GroupMappingInMemory>> DeviceTypeIdToMappings { get; private set; }

    public IReadOnlyDictionary<int, IReadOnlyOverlapRangeDictionary<int>> DeviceTypeIdToRangeDictionary { get; private set; }

    /// <summary>
    /// The inner values are mutable List&lt;int&gt; instances, so the read-only outer interfaces do
    /// not stop holders from changing those lists.
    /// </summary>
    public IReadOnlyDictionary<int, IReadOnlyDictionary<string, List<int>>> DevTypeIdToFqdnStringsDictionary { get; private set; }

    public IReadOnlyDictionary<int, IReadOnlyList<int>> DeviceTypeIdToNonIpv4MappingIndexes { get; private set; }

    public GroupMappingsData(IReadOnlyDictionary<int,IReadOnlyList<int>> groupIdsUsedByMappings, 
        IReadOnlyDictionary<int, IReadOnlyList<GroupMappingInMemory>> deviceTypeIdToMappings,
        IReadOnlyDictionary<int, IReadOnlyOverlapRangeDictionary<int>> deviceTypeIdToRangeDictionary,
        IReadOnlyDictionary<int, IReadOnlyDictionary<string, List<int>>> devTypeIdToFqdnStringsDictionary,
        IReadOnlyDictionary<int, IReadOnlyList<int>> deviceTypeIdToNonIpv4MappingIndexes)
    {
        // Arguments are kept by reference, without copying or null checks. Later changes the
        // caller makes to a passed dictionary stay visible through these properties.
        GroupIdsUsedByMappings = groupIdsUsedByMappings;
        DeviceTypeIdToMappings = deviceTypeIdToMappings;
        DeviceTypeIdToRangeDictionary = deviceTypeIdToRangeDictionary;
        DevTypeIdToFqdnStringsDictionary = devTypeIdToFqdnStringsDictionary;
        DeviceTypeIdToNonIpv4MappingIndexes = deviceTypeIdToNonIpv4MappingIndexes;
    }

    /// <summary>
    /// Every table exists but is empty, so TryGetValue lookups find nothing instead of
    /// dereferencing null.
    /// </summary>
    public GroupMappingsData():this(new Dictionary<int, IReadOnlyList<int>>(),
        new Dictionary<int, IReadOnlyList<GroupMappingInMemory>>(),
        new Dictionary<int, IReadOnlyOverlapRangeDictionary<int>>(),
        new Dictionary<int, IReadOnlyDictionary<string, List<int>>>(),
        new Dictionary<int, IReadOnlyList<int>>())
    {
        
    }
}

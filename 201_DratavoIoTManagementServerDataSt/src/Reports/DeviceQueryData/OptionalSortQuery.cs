/*
 * Describes an optional report sort by a property path, with the direction held as plain text.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Reports.DeviceQueryData
{
    public class OptionalSortQuery
    {
        public string MongoDbPropertyQueryPath { get; set; }
        public string SortDirection { get; set; }
        public bool IsDeviceStateProperty { get; set; }

    }
}

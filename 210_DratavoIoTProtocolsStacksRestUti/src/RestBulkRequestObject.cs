/*
 * Collects request ids and device ids, pairs them by position into BulkRequest, and hands the
 * parser that list as a JSON string along with its pair count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dratavo.IoT.Common;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Class to hold Rest Bulk Request object.
    /// Provides ability to add multiple device Ids and their corresponding request Ids
    /// </summary>
    public class RestBulkRequestObject : BaseParserObject
    {
        public override string ParserObjectName => "RestBulkRequestObject";

        public List<uint> RequestIds { get; } = new List<uint>();

        public List<string> DeviceIds { get; } = new List<string>();

        /// <summary>
        /// Bulk request object containing RequestId and DeviceId pairs
        /// </summary>
        public List<RequestDeviceIdMap> BulkRequest { get; } = new List<RequestDeviceIdMap>();

        public int Total => BulkRequest.Count;

        public void AddRequests(IList<uint> requestIds, IList<string> deviceIds)
        {
            RequestIds.AddRange(requestIds);
            DeviceIds.AddRange(deviceIds);

            // Pairs are made by index, so deviceIds needs at least as many entries as requestIds:
            // ids [7, 8] with devices ["a", "b"] give {7, a} and {8, b}, and Total becomes 2.
            // Extra device ids still land in DeviceIds but get no pair.
            BulkRequest.AddRange(requestIds.Select((rid, idx) => new RequestDeviceIdMap{ RequestId = rid, DeviceId = deviceIds[idx]}));
        }

        public override object GetObjectValue(string key)
        {
            return key switch
            {
                null => null,
                nameof(BulkRequest) => GetBulkRequestBody(),
                nameof(Total) => Total,
                _ => base.GetObjectValue(key)
            };
        }

        private string GetBulkRequestBody()
        {
            return JsonSerializer.Serialize(BulkRequest, JsonSerializerOptions.Default);
        }
    }
}

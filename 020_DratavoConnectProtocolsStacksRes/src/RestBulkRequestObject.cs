/*
 * Collects request id and device id pairs for a bulk REST call and exposes them to the parser by
 * name. "BulkRequest" is rendered as a JSON array of the pairs, and "Total" as their count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class RestBulkRequestObject : BaseParserObject
    {
        public List<uint> RequestIds { get; } = new();
        public List<string> DeviceIds { get; } = new();
        public List<RequestDeviceIdMap> BulkRequest { get; } = new();

        public override string ParserObjectName => "RestBulkRequestObject";

        public int Total => BulkRequest.Count;

        /// <summary>
        /// Pairs entries by index, so deviceIds needs at least as many entries as requestIds.
        /// Device ids beyond that count are added to DeviceIds but get no pair.
        /// </summary>
        public void AddRequests(IList<uint> requestIds, IList<string> deviceIds)
        {
            RequestIds.AddRange(requestIds);
            DeviceIds.AddRange(deviceIds);
            var bulkRequest = requestIds.Select((rid, idx) => new RequestDeviceIdMap { RequestId = rid, DeviceId = deviceIds[idx] });
            BulkRequest.AddRange(bulkRequest);
        }

        public override object GetObjectValue(string key)
        {
            if (key == null)
                return null;

            switch (key)
            {
                case "BulkRequest":
                    return GetBulkRequestBody();
                case "Total":
                    return Total;
                default:
                    return base.GetObjectValue(key);
            }
        }

        private string GetBulkRequestBody()
        {
            // JsonSerializerOptions.Default applies no naming policy, so property names appear as
            // declared on RequestDeviceIdMap.
            return JsonSerializer.Serialize(BulkRequest, JsonSerializerOptions.Default);
        }
    }
}

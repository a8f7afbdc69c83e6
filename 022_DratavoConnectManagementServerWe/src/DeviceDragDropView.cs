/*
 * Describes a drag-and-drop move: a list of DragDevicesFromGroupView entries and the id of the
 * target group.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceDragDropView
    {
        [JsonProperty("dragDevicesFromGroupViews")]
        [JsonPropertyName("dragDevicesFromGroupViews")]
        public List<DragDevicesFromGroupView> DragDevicesFromGroupViews { get; set; }

        [JsonProperty("toGroupId")]
        [JsonPropertyName("toGroupId")]
        public int ToGroupId { get; set; }
    }
}

/*
 * Bundles one device with its info cards, status flag history and notes into a single JSON
 * response, with matching keys for both serializers.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Cards;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceViews
{
    public class DeviceWithNotesAndStatusFlagHistoryView
    {
        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public int DeviceId { get; set; }

        [JsonProperty("deviceView")]
        [JsonPropertyName("deviceView")]
        public DeviceView DeviceView { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so a lazy sequence assigned here is enumerated when the object is
        /// serialized, not when it is set.
        /// </summary>
        [JsonProperty("infoCardViews")]
        [JsonPropertyName("infoCardViews")]
        public IEnumerable<InfoCardView> InfoCardViews { get; set; }

        [JsonProperty("deviceStatusFlagHistoryViews")]
        [JsonPropertyName("deviceStatusFlagHistoryViews")]
        public IEnumerable<DeviceStatusFlagHistoryView> DeviceStatusFlagHistoryViews { get; set; }

        [JsonProperty("deviceNoteViews")]
        [JsonPropertyName("deviceNoteViews")]
        public IEnumerable<DeviceNoteView> DeviceNoteViews { get; set; }

        /// <summary>
        /// Set independently of DeviceNoteViews; nothing here computes it from that sequence.
        /// </summary>
        [JsonProperty("notesTotalCount")]
        [JsonPropertyName("notesTotalCount")]
        public int NotesTotalCount { get; set; }
    }
}

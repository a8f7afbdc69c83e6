/*
 * Bundles one device's data for a single JSON payload: its id, its DeviceView, the info cards, the
 * status-flag history entries and the notes. Each property carries both a Newtonsoft.Json and a
 * System.Text.Json name attribute, so the camelCase keys stay the same whichever serializer writes
 * or reads the object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

public class DeviceWithNotesAndStatusFlagHistoryView
{
    [JsonProperty("deviceId")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
    public int DeviceId { get; set; }

    [JsonProperty("deviceView")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceView")]
    public DeviceView DeviceView { get; set; }

    [JsonProperty("infoCardViews")]
    [System.Text.Json.Serialization.JsonPropertyName("infoCardViews")]
    public IEnumerable<InfoCardView> InfoCardViews { get; set; }

    [JsonProperty("deviceStatusFlagHistoryViews")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceStatusFlagHistoryViews")]
    public IEnumerable<DeviceStatusFlagHistoryView> DeviceStatusFlagHistoryViews { get; set; }

    [JsonProperty("deviceNoteViews")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceNoteViews")]
    public IEnumerable<DeviceNoteView> DeviceNoteViews { get; set; }

    /// <summary>
    /// Set independently of DeviceNoteViews; nothing here keeps this count equal to the number of
    /// notes in that collection.
    /// </summary>
    [JsonProperty("notesTotalCount")]
    [System.Text.Json.Serialization.JsonPropertyName("notesTotalCount")]
    public int NotesTotalCount { get; set; }
}

/*
 * Maps a stored group note into a JSON view that both Newtonsoft and System.Text.Json can
 * serialize, adding a group path that the caller supplies.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities {
    using Newtonsoft.Json;
    using Dratavo.Connect.ManagementServer.DataStructures;
    using ManagementServerEntities = Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
    using System;
    using System.Text.Json.Serialization;

    public class GroupNoteView
        {
        /// <summary>
        /// Leaves every property null, for use by deserializers.
        /// </summary>
        public GroupNoteView() { }

        /// <summary>
        /// The note and its User must be non-null, since both are dereferenced unconditionally;
        /// groupPath is taken as given.
        /// </summary>
        public GroupNoteView(ManagementServerEntities.GroupNote groupNote, string groupPath) {
            Id = groupNote.Id;
            Description = groupNote.Description;
            GroupPath = groupPath;
            // Converting to UTC makes the stored offset zero whatever the server's local time
            // zone.
            EditDate = groupNote.EditDate.ToUniversalTime();
            Icon = groupNote.Icon;
            Subject = groupNote.Subject;
            // UserName holds only the name returned here, not the user object.
            UserName = groupNote.User.GetUserName();
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int? Id { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("groupPath")]
        [JsonPropertyName("groupPath")]
        public string GroupPath { get; set; }

        [JsonProperty("editDate")]
        [JsonPropertyName("editDate")]
        public DateTimeOffset? EditDate { get; set; }

        [JsonProperty("icon")]
        [JsonPropertyName("icon")]
        public string Icon { get; set; }

        [JsonProperty("subject")]
        [JsonPropertyName("subject")]
        public string Subject { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }
    }
}

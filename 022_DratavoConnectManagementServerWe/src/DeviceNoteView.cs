/*
 * Flattens a DeviceNote entity into a JSON view. It copies the note's id, text, icon and subject,
 * and resolves the device name and user name through the note's Device and User navigations.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceNoteView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public Nullable<int> Id { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceName")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }

        [Newtonsoft.Json.JsonProperty("editDate")]
        [System.Text.Json.Serialization.JsonPropertyName("editDate")]
        public Nullable<DateTimeOffset> EditDate { get; set; }

        [Newtonsoft.Json.JsonProperty("icon")]
        [System.Text.Json.Serialization.JsonPropertyName("icon")]
        public string Icon { get; set; }

        [Newtonsoft.Json.JsonProperty("subject")]
        [System.Text.Json.Serialization.JsonPropertyName("subject")]
        public string Subject { get; set; }

        [Newtonsoft.Json.JsonProperty("userName")]
        [System.Text.Json.Serialization.JsonPropertyName("userName")]
        public string UserName { get; set; }

        public DeviceNoteView() { }

        /// <summary>
        /// note.Device is dereferenced directly, so a note whose Device is null throws
        /// NullReferenceException here.
        /// </summary>
        public DeviceNoteView(DeviceNote note)
        {
            Id = note.Id;
            Description = note.Description;
            DeviceName = note.Device.Name;
            // The edit date is converted to UTC before it is assigned, so the serialized value
            // carries a zero offset for the same instant.
            EditDate = note.EditDate.ToUniversalTime();
            Icon = note.Icon;
            Subject = note.Subject;
            UserName = note.User.GetUserName();
        }
    }
}

/*
 * Holds one name and value pair of user preferences. It is built from a stored UserPreferences
 * record, or created empty and filled by deserialization.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.UserEntities
{
    /// <summary>
    /// Represents the structure for a single user preference.
    /// </summary>
    public class UserPreferencesView
    {
        public UserPreferencesView()
        {
        }

        /// <summary>
        /// Copies both strings as they are; a null preferences argument throws
        /// NullReferenceException.
        /// </summary>
        public UserPreferencesView(UserPreferences preferences)
        {
            PropertyName = preferences.PropertyName;
            PropertyValue = preferences.PropertyValue;
        }

        /// <summary>
        /// The JSON names here are PascalCase, matching the property names, unlike the camelCase
        /// names in the other views.
        /// </summary>
        [JsonProperty("PropertyName")]
        [System.Text.Json.Serialization.JsonPropertyName("PropertyName")]
        public string PropertyName { get; set; }

        [JsonProperty("PropertyValue")]
        [System.Text.Json.Serialization.JsonPropertyName("PropertyValue")]
        public string PropertyValue { get; set; }
    }
}

/*
 * Carries a profile property detail's name, long name and resource type as JSON. The copying
 * constructor takes those three values from a ProfilePropertyDetail, and the empty one lets the
 * serializers build it. ProfilePropertyView creates one of these per entry in a property's detail
 * map.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceViews
{
    public class ProfilePropertyDetailView
    {
        public ProfilePropertyDetailView()
        {
        }

        public ProfilePropertyDetailView(ProfilePropertyDetail propertyDetail)
        {
            Name = propertyDetail.Name;
            LongName = propertyDetail.LongName;
            Type = propertyDetail.Type;
        }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("longName")]
        [JsonPropertyName("longName")]
        public string LongName { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ResourceType Type { get; set; }
    }
}

/*
 * Six media behaviour options held as strings. With no JsonPropertyName attributes, their JSON
 * names come from the property names under whatever naming policy the serializer options apply.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class MediaSettings
    {
        public string PowerUpAction { get; set; } = "test";

        public string HeadDownAction { get; set; } = "test";

        public string HoldFeedButtonAction { get; set; } = "test";

        public string LabelCounter { get; set; } = "test";

        public string LTSSensitivityLevel { get; set; } = "test";

        public string MediaOutImmediateStop { get; set; } = "test";
    }
}

/*
 * Holds the formatting attached to one Quill delta op, read from its "attributes" object. Every
 * property is nullable, so a key missing from the JSON stays null and the renderers treat null as
 * "not set". Null properties are also left out when the object is written back to JSON. Text
 * rendering reads the styling, color, size, link, header, list and indent properties. Image
 * rendering reads only Width and Height.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace QuillJS.Delta.Net
{
    [DataContract]
    public class Attributes
    {
        [DataMember(Name = "bold"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Bold { get; set; }

        [DataMember(Name = "italic"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Italic { get; set; }

        [DataMember(Name = "underline"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Underline { get; set; }

        [DataMember(Name = "strike"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Strike { get; set; }
        
		[DataMember(Name = "color"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }
		
		/// <summary>
		/// StringEnumConverter reads either an enum member name or, by default, an integer, so
		/// Quill's numeric header level 1 maps to H1 through the declared values.
		/// </summary>
		[DataMember(Name = "header"), JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(StringEnumConverter))]
        public HeaderType? Header { get; set; }

        [DataMember(Name = "size"), JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(StringEnumConverter))]
        public FontSizeType? Size { get; set; }

        [DataMember(Name = "indent"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Indent { get; set; }
		
        [DataMember(Name = "background"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Background { get; set; }

        [DataMember(Name = "list"), JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(StringEnumConverter))]
        public ListType? List { get; set; }

        /// <summary>
        /// Width and Height are used only when an image embed is rendered.
        /// </summary>
        [DataMember(Name = "width"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Width { get; set; }

        [DataMember(Name = "height"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Height { get; set; }

        [DataMember(Name = "link"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Link { get; set; }
    }
}

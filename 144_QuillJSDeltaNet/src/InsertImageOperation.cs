/*
 * Renders a Quill image embed as a self-closing img element. The source string is HTML-encoded,
 * width and height come from the attributes, and an optional imageId comes from the op itself. The
 * shared HtmlContext is neither read nor changed, so an image does not open or close any block.
 */
using Newtonsoft.Json;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace QuillJS.Delta.Net
{
    [DataContract]
    public class InsertImageOperation : Operation
    {
        private Attributes _attributes;

        [DataMember(Name = "imageId"), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ImageId { get; set; }
        [DataMember(Name = "insert")]
        public Image Insert { get; set; }
        [DataMember(Name = "attributes")]
        public Attributes Attributes
        {
            // Lazily creates an empty Attributes so ToHtml can read Width and Height even when the
            // JSON had no attributes object.
            get
            {
                if (_attributes == null) { _attributes = new Attributes(); }
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        /// <summary>
        /// For example, image "a.png" with width 100 gives &lt;img src="a.png" width="100" /&gt;.
        /// </summary>
        public override StringBuilder ToHtml(HtmlContext context)
        {
            var html = new StringBuilder();

            html.Append("<img src=\"");
            html.Append(WebUtility.HtmlEncode(Insert.ImageContent));
            html.Append("\"");
            if (Attributes.Width.HasValue)
            {
                html.Append(" width=\"");
                html.Append(Attributes.Width);
                html.Append("\"");
            }

            if (Attributes.Height.HasValue)
            {
                html.Append(" height=\"");
                html.Append(Attributes.Height);
                html.Append("\"");
            }

            if (ImageId.HasValue)
            {
                html.Append(" imageId=\"");
                html.Append(ImageId);
                html.Append("\"");
            }
           
            html.Append(" />");

            return html;
        }
    }
}

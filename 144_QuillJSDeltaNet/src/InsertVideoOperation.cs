/*
 * Recognized video embeds render as nothing and leave the shared HtmlContext unchanged.
 */
using System.Runtime.Serialization;
using System.Text;

namespace QuillJS.Delta.Net
{    
    [DataContract]
    public class InsertVideoOperation : Operation
    {        
        [DataMember(Name = "insert")]
        public Video Insert { get; set; }

        public override StringBuilder ToHtml(HtmlContext context)
        {
            return new StringBuilder();
        }        
    }
}

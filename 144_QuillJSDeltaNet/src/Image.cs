/*
 * Deserialization target for an image embed, holding the string under the "image" key.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace QuillJS.Delta.Net
{
    [DataContract]
    public class Image
    {        
        [DataMember(Name = "image")]
        public string ImageContent { get; set; }
    }
}

/*
 * Deserialization target for a video embed, holding the string under the "video" key.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace QuillJS.Delta.Net
{
    [DataContract]
    public class Video
    {        
        [DataMember(Name = "video")]
        public string VideoContent { get; set; }
    }
}

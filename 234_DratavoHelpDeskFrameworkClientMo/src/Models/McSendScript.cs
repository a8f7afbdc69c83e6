/*
 * Device action script as returned by GetDeviceActionScripts, with id, name and script content.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Send script model.
    /// </summary>
    [DataContractAttribute()]
    public class McSendScript
    {
        /// <summary>
        /// Bound to the member literally named $type, which carries the script's type tag.
        /// </summary>
        [DataMemberAttribute(Name="$type")]
        public string ScriptType { get; set; }
        
        [DataMemberAttribute()]
        public string Id { get; set; }

        [DataMemberAttribute()]
        public string Name { get; set; }

        [DataMemberAttribute()]
        public string Content { get; set; }
    }
}

/*
 * Holds a collection of string responses for serialization, starting as an empty list so a newly
 * constructed instance does not carry null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Security.Models
{
    public class RsaKeyResponseModel
    {

        [DataMember(Name = "responses")]
        public ICollection<string> Responses { get; set; } = new Collection<string>();
    }
}

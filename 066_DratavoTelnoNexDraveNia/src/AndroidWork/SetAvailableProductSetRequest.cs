/*
 * Assigns a set of product IDs to one user under an enterprise; ProductIds is typed as an
 * interface, so the serializer chooses its concrete collection type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class SetAvailableProductSetRequest : EnterpriseRequest, IHaveUserId
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public ICollection<string> ProductIds { get; set; }
    }
}

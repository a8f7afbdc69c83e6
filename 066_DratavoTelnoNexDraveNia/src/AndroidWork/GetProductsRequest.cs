/*
 * Lists product IDs under an enterprise, together with one language code string for the whole
 * request.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GetProductsRequest : EnterpriseRequest
    {
        [DataMember]
        public string[] ProductIds { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }
    }
}

/*
 * Serializable country entry with a display name, a code string and an icon held as a Uri.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AppleStoreSearchService
{
    [DataContract]
    public class CountryInfo
    {
        [DataMember]
        public string CountryName { get; set; }

        [DataMember]
        public string CountryCode { get; set; }

        [DataMember]
        public Uri IconUri { get; set; }
    }
}

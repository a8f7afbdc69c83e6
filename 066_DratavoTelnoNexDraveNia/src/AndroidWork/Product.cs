/*
 * Serializable product record. Id, Title, AuthorName, IconUri and DetailsUri have private setters,
 * so deserialization fills them; five members have internal setters, and the rest are public.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.AndroidWork.ProductRestrictions;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class Product
    {
        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Title { get; private set; }

        [DataMember]
        public string AuthorName { get; private set; }

        [DataMember]
        public Uri IconUri { get; private set; }

        [DataMember]
        public Uri DetailsUri { get; private set; }

        [DataMember]
        public ProductRestriction[] ProductRestrictions { get; set; }

        [DataMember]
        public string AppRestrictionSchema { get; set; }

        /// <summary>
        /// Because this member and the other collections are typed as ICollection, the serializer
        /// picks their concrete type when it deserializes, since an interface cannot be
        /// instantiated.
        /// </summary>
        [DataMember]
        public ICollection<string> AvailableCountries { get; internal set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DistributionChannel DistributionChannel { get; set; }

        [DataMember]
        public ICollection<ProductVersion> Versions { get; internal set; }

        [DataMember]
        public ProductPriceType PriceKind { get; internal set; }

        [DataMember]
        public ICollection<Uri> ScreenshotUrls { get; internal set; }

        [DataMember]
        public Uri WorkDetailsUrl { get; set; }

        /// <summary>
        /// Internal setters let code in the same assembly fill AvailableCountries, Versions,
        /// PriceKind, ScreenshotUrls and AppTracks, while other assemblies can only read them.
        /// </summary>
        [DataMember]
        public ICollection<ProductAppTrack> AppTracks { get; internal set; } 
    }
}

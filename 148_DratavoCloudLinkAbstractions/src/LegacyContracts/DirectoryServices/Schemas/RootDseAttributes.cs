namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates custom distinguishing attributes from the root Dse.
    /// </summary>
    [DataContract]
    public class RootDseAttributes
    {
        /// <summary>
        /// Gets or sets the domain controller function attribute name.
        /// </summary>
        [DataMember]
        public string DomainControllerFunctionalityAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the default naming context attribute name.
        /// </summary>
        [DataMember]
        public string DefaultNamingContextAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the schema naming context attribute name.
        /// </summary>
        [DataMember]
        public string SchemaNamingContextAttributeName { get; set; }

        /// <summary>
        /// Equality needs the exact type RootDseAttributes.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null is never equal.
            if (obj == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so a derived instance never matches.
            if (obj.GetType() != typeof(RootDseAttributes))
            {
                return false;
            }

            // The type check above makes this cast safe.
            return this.Equals((RootDseAttributes)obj);
        }

        /// <summary>
        /// Hashes the three attribute names; a null name adds 1.
        /// </summary>
        public override int GetHashCode()
        {
            // The three names enter the hash in a fixed order.
            return (((this.DomainControllerFunctionalityAttributeName != null ? this.DomainControllerFunctionalityAttributeName.GetHashCode() : 1) * 397)
                    ^ (this.DefaultNamingContextAttributeName != null ? this.DefaultNamingContextAttributeName.GetHashCode() : 1)) * 397 ^
                   (this.SchemaNamingContextAttributeName != null ? this.SchemaNamingContextAttributeName.GetHashCode() : 1);
        }

        /// <summary>
        /// All three names must match ordinally.
        /// </summary>
        public bool Equals(RootDseAttributes other)
        {
            // Null is never equal.
            if (other == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two null names count as equal.
            return Equals(other.DomainControllerFunctionalityAttributeName, this.DomainControllerFunctionalityAttributeName)
                   && Equals(other.DefaultNamingContextAttributeName, this.DefaultNamingContextAttributeName)
                   && Equals(other.SchemaNamingContextAttributeName, this.SchemaNamingContextAttributeName);
        }
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates custom distinguishing attribute names and values.
    /// </summary>
    [DataContract]
    public class GeneralAttributes
    {
        /// <summary>
        /// Gets or sets the object class attribute name.
        /// </summary>
        [DataMember]
        public string ObjectClassAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the object class user attribute value.
        /// </summary>
        [DataMember]
        public string ObjectClassUserAttributeValue { get; set; }

        /// <summary>
        /// Gets or sets the object clas group attribute value.
        /// </summary>
        [DataMember]
        public string ObjectClassGroupAttributeValue { get; set; }

        /// <summary>
        /// filter to get Custom attributes.
        /// </summary>
        [DataMember]
        public string CustomAttributeSearchNode { get; set; }

        /// <summary>
        /// Equality needs the exact type GeneralAttributes.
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
            if (obj.GetType() != typeof(GeneralAttributes))
            {
                return false;
            }

            // The type check above makes this cast safe.
            return this.Equals((GeneralAttributes)obj);
        }

        /// <summary>
        /// Hashes the three object class members; a null member adds 1. CustomAttributeSearchNode
        /// is left out, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (((this.ObjectClassAttributeName != null ? this.ObjectClassAttributeName.GetHashCode() : 1) * 397)
                    ^ (this.ObjectClassUserAttributeValue != null ? this.ObjectClassUserAttributeValue.GetHashCode() : 1)) * 397 ^
                   (this.ObjectClassGroupAttributeValue != null ? this.ObjectClassGroupAttributeValue.GetHashCode() : 1);
        }

        /// <summary>
        /// CustomAttributeSearchNode takes no part, so two instances that differ only there are
        /// equal.
        /// </summary>
        public bool Equals(GeneralAttributes other)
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

            // Strings are compared ordinally through object.Equals.
            return Equals(other.ObjectClassAttributeName, this.ObjectClassAttributeName)
                   && Equals(other.ObjectClassUserAttributeValue, this.ObjectClassUserAttributeValue)
                   && Equals(other.ObjectClassGroupAttributeValue, this.ObjectClassGroupAttributeValue);
        }
    }
}

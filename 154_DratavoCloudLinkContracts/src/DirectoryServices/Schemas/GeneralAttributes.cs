/*
 * A serializable data contract holding three strings: the name of an object-class attribute and
 * the values of that attribute that mark users and groups. Instances compare by the value of all
 * three strings, and GetHashCode mixes the same three fields, so equal instances hash alike.
 */
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Contracts.DirectoryServices.Schemas
{
    [DataContract]
    public class GeneralAttributes
    {
        [DataMember]
        public string ObjectClassAttributeName { get; set; }

        [DataMember]
        public string ObjectClassUserAttributeValue { get; set; }

        [DataMember]
        public string ObjectClassGroupAttributeValue { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type must match, so a subclass instance never equals a GeneralAttributes,
            // even with the same values.
            if (obj.GetType() != typeof(GeneralAttributes))
            {
                return false;
            }

            return Equals((GeneralAttributes)obj);
        }

        public override int GetHashCode()
        {
            // A null field adds 1, and each step multiplies by 397 then XORs. For all nulls: 1,
            // then 1*397^1=396, then 396*397^1=157213.
            int hashCode = ObjectClassAttributeName != null
                ? ObjectClassAttributeName.GetHashCode()
                : 1;
            hashCode = hashCode * 397 ^ (ObjectClassUserAttributeValue != null
                ? ObjectClassUserAttributeValue.GetHashCode()
                : 1);
            hashCode = hashCode * 397 ^ (ObjectClassGroupAttributeValue != null
                ? ObjectClassGroupAttributeValue.GetHashCode()
                : 1);
            return hashCode;
        }

        public bool Equals(GeneralAttributes other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals treats two nulls as equal and compares strings
            // case-sensitively.
            return Equals(other.ObjectClassAttributeName, ObjectClassAttributeName) &&
                   Equals(other.ObjectClassUserAttributeValue, ObjectClassUserAttributeValue) &&
                   Equals(other.ObjectClassGroupAttributeValue, ObjectClassGroupAttributeValue);
        }
    }
}

/*
 * Groups the general, root DSE, user and group attribute sets of an LDAP schema into one data
 * contract, with value equality built from each part's own Equals and GetHashCode.
 */
namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that contains ldap information about principals and their attributes.
    /// </summary>
    [DataContract]
    public class Schema
    {
        [DataMember]
        public GeneralAttributes GeneralAttributes { get; set; }

        [DataMember]
        public RootDseAttributes RootDseAttributes { get; set; }

        [DataMember]
        public UserAttributes UserAttributes { get; set; }

        [DataMember]
        public GroupAttributes GroupAttributes { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type test, so an instance of a class derived from Schema never equals a
            // plain Schema.
            if (obj.GetType() != typeof(Schema))
            {
                return false;
            }

            return this.Equals((Schema)obj);
        }

        public override int GetHashCode()
        {
            // A null part adds 1, so with all four parts null the hash is ((1*397^1)*397^1)*397^1
            // = 62413560.
            return (((this.GeneralAttributes != null ? this.GeneralAttributes.GetHashCode() : 1) * 397 ^
                    (this.RootDseAttributes != null ? this.RootDseAttributes.GetHashCode() : 1)) * 397 ^
                    (this.UserAttributes != null ? this.UserAttributes.GetHashCode() : 1)) * 397 ^
                    (this.GroupAttributes != null ? this.GroupAttributes.GetHashCode() : 1);
        }

        public bool Equals(Schema other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals treats two null parts as equal and otherwise calls the
            // part's virtual Equals, so user and group attributes also compare their base fields.
            return Equals(other.GeneralAttributes, this.GeneralAttributes) && Equals(other.RootDseAttributes, this.RootDseAttributes) && Equals(other.UserAttributes, this.UserAttributes) && Equals(other.GroupAttributes, this.GroupAttributes);
        }
    }
}

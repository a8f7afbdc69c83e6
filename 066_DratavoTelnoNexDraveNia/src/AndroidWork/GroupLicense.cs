/*
 * Read-only license record: all five setters are private, and DataContractSerializer can still
 * write to private setters, so the values arrive through deserialization rather than from callers.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class GroupLicense
    {
        [DataMember]
        public AcquisitionKind AcquisitionKind { get; private set; }

        [DataMember]
        public bool Approved { get; private set; }

        [DataMember]
        public string ProductId { get; private set; }

        [DataMember]
        public int ProvisionedLicenses { get; private set; }

        [DataMember]
        public int PurchasedLicenses { get; private set; }
    }
}

/*
 * Enrollment profile data contracts, with a site, deployment and enrollment servers and the device
 * it targets, plus counts of maximum, published and deleted profiles.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.EnrollmentService
{
    [DataContract]
    public class EnrollmentProfileData
    {
        [DataMember]
        public string SiteName { get; set; }

        [DataMember]
        public string DeploymentServer { get; set; }

        [DataMember]
        public string EnrollmentServers { get; set; }

        /// <summary>
        /// IsRequired makes deserialization fail when the element is absent, instead of defaulting
        /// to zero.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int MethodId { get; set; }

        [DataMember]
        public string DeviceClass { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        /// <summary>
        /// Order 2 and then 3 place these after all unordered members, which are written
        /// alphabetically.
        /// </summary>
        [DataMember(Order = 2)]
        public string ShortUrl { get; set; }

        [DataMember(Order = 3)]
        public string EnrollmentId { get; set; }
    }

    [DataContract]
    public class EnrollmentProfilesAmountsData
    {
        [DataMember]
        public int MaximumProfilesAmount { get; set; }

        [DataMember]
        public int PublishedProfilesAmount { get; set; }

        [DataMember]
        public int DeletedProfilesAmount { get; set; }
    }
}

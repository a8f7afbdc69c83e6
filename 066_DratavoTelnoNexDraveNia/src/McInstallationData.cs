/*
 * Installation identity sent to services: registration code, installation id, locale and
 * activation details.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia
{
    [DataContract]
    public class McInstallationData
    {
        /// <summary>
        /// Leaves every member null or zero for the serializer or for later assignment.
        /// </summary>
        public McInstallationData()
        { }

        public McInstallationData(string strRegistrationCode, string strInstallationId)
        {
            RegistrationCode = strRegistrationCode;
            InstallationId = strInstallationId;
        }

        [DataMember]
        public string RegistrationCode { get; set; }

        [DataMember]
        public string InstallationId { get; set; }

        [DataMember]
        public int Lcid { get; set; }

        /// <summary>
        /// Order 1 members are written after unordered ones, alphabetically, so LastActivationId
        /// precedes ProductVersion; Order 2 comes last.
        /// </summary>
        [DataMember(Order = 1)]
        public string ProductVersion { get; set; }

        [DataMember(Order = 1)]
        public int LastActivationId { get; set; }

        [DataMember(Order = 2)]
        public string PreviousRegistrationCode { get; set; }
    }
}

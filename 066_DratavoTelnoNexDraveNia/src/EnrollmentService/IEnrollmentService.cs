
/*
 * WCF contract for an installation's enrollment profiles: publish, update and delete a profile,
 * read profile amounts and publish root certificates. The first four operations return an
 * OperationResult, and their out parameters travel back in the same reply message. Delete is
 * chosen by a device class string rather than by a profile object.
 */
namespace Dratavo.TelnoNex.DraveNia.EnrollmentService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://dratavo.net/service/mcactivation/enrollment")]
    public interface IEnrollmentService
    {
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        OperationResult PublishEnrollmentProfile(
            EnrollmentProfileData dataProfile,
            McInstallationData dataMcInstallation,
            out string enrollmentId
        );

        /// <summary>
        /// Update hands back both the enrollment id and a short URL, while publish hands back only
        /// the id.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        OperationResult UpdateEnrollmentProfile(
            EnrollmentProfileData dataProfile,
            McInstallationData dataMcInstallation,
            out string enrollmentId,
            out string shortUrl
        );

        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        OperationResult DeleteEnrollmentProfile(
            McInstallationData dataMcInstallation,
            string deviceClass
        );

        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        OperationResult GetProfilesAmountLogic(
            McInstallationData dataMcInstallation,
            out EnrollmentProfilesAmountsData amounts
        );

        /// <summary>
        /// Returns void, so success shows only as the absence of a ServerError fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        void PublishRootCertificates(McInstallationData installationData, string[] certificates);
    }
}

/*
 * WCF contract for display style packages: one operation returns the latest package version as an
 * int, another downloads the package for a given version number, and a third lists supported
 * device models.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.Honeywell
{
    [ServiceContract]
    public interface IPresentationService
    {
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        DisplayStylesPackage DownloadDisplayStylesPackage(McInstallationData installationData, int packageVersion);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        int GetLatestDisplayStylesPackageVersion(McInstallationData installationData);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        string[] GetDeviceSupportedModels(McInstallationData installationData);
    }
}

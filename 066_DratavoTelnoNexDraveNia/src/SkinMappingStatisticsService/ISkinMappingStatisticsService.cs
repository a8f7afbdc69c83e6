/*
 * One-way WCF contract: the client sends skin mapping information for an installation and does not
 * wait for a reply.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.SkinMappingStatisticsService
{
    [ServiceContract]
    public interface ISkinMappingStatisticsService
    {
        [OperationContract(IsOneWay = true)]
        void SendSkinMappingInformation(
            McInstallationData installationData,
            SkinMappingInfo skinMappingInfo);
    }
}

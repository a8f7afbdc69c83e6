
/*
 * WCF contract whose single operation returns a string and also hands back a key through an out
 * parameter, both in the same reply.
 */
namespace Dratavo.TelnoNex.DraveNia.LocationService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://dratavo.net/service/mcactivation/location")]
    public interface ILocationService
    {
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        string GetKey(McInstallationData dataMcInstallation, AccessRequestParameters requestParameters, out string key);
    }
}

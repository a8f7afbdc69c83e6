
/*
 * WCF contract that returns an array of country information for an installation; failures arrive
 * as ServerError faults.
 */
namespace Dratavo.TelnoNex.DraveNia.AppleStoreSearchService
{
    [System.ServiceModel.ServiceContract]
    public interface IAppleStoreSearchService
    {
        [System.ServiceModel.OperationContract]
        [System.ServiceModel.FaultContract(typeof(ServerError))]
        CountryInfo[] GetCountryInfos(McInstallationData installationData);
    }
}

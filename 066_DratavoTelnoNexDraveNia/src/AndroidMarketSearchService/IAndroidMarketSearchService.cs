/*
 * Declares a WCF contract for searching market applications and fetching their details, either by
 * application id string or, for localized details, through an ApplicationInfoRequest. Each
 * operation takes McInstallationData and declares ServerError as its fault.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.AndroidMarketSearchService
{
	[ServiceContract]
	public interface IAndroidMarketSearchService
	{
		[OperationContract]
		[FaultContract(typeof(ServerError))]
		ApplicationInfo[] Search(McInstallationData installationData, SearchRequest searchRequest);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		DetailedApplicationInfo GetApplicationDetails(McInstallationData installationData, string applicationId);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		DetailedApplicationInfo GetLocalizedApplicationDetails(McInstallationData installationData, ApplicationInfoRequest applicationRequest);
	}
}
